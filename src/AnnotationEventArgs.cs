using System;
using System.Runtime.CompilerServices;

namespace DravoTec.NetIEClient.Annotation
{
    /// <summary>
    /// Contains data for the Annotation Objects related event.
    /// </summary>
    public class AnnotationEventArgs : EventArgs
    {
        private AnnotationObject _object;

        /// <summary>
        /// Internal: only this assembly raises annotation events, so hosts receive instances but
        /// never build them.
        /// </summary>
        internal AnnotationEventArgs(AnnotationObject o)
        {
            _object = o;
        }
        /// <summary>
        /// Gets the annotation object which is related to this event.
        /// </summary>
        public AnnotationObject Object
        {
            get { return _object; }
        }
    }

    /// <summary>
    /// Contains event data for the Annotation Command Events.
    /// </summary>
    /// <remarks>
    /// The Annotation Command Events notify the Client application
    /// about various user operations with the Annotation Objects, such as
    /// Adding New Object, or Deleting, Cloning User Objects and so on.
    /// </remarks>
    public sealed class AnnotationCommandEventArgs : EventArgs
    {
        private int _id = 0;
        /// <summary>
        /// Internal so code in this assembly can read the host's decision directly after raising
        /// the event; hosts change it only through Handled.
        /// </summary>
        internal bool isHandled = false;

        /// <summary>
        /// The id is fixed here and read-only afterwards, so every handler of one event sees the
        /// same command.
        /// </summary>
        internal AnnotationCommandEventArgs(int id)
        {
            _id = id;
            // Every new instance starts unhandled, so a command counts as handled only if a
            // handler sets Handled to true.
            isHandled = false;
        }
        /// <summary>
        /// Gets or sets whether the user application has handled
        /// the Annotation Command Event.
        /// </summary>
        /// <remarks>
        /// The Annotation Command Event is handled if the value of this property
        /// is set to true.
        /// </remarks>
        public bool Handled
        {
            get { return isHandled; }
            set { isHandled = value; }
        }
        /// <summary>
        /// Retrieves the ID of the AnnotationCommand Event.
        /// </summary>
        public int ID
        {
            get { return _id; }
        }
    }
}
