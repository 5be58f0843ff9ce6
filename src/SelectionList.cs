/*
 * Runs each operation on every annotation object in the list, so one call acts on the whole
 * selection. Most methods forward to a per-object method. GetAttribute reads only the first item,
 * and GetBounds joins the bounds of the visible items.
 */
using System.Drawing;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Holds the selected annotation objects and applies operations to all of them.
	/// </summary>
	public class SelectionList : AnnotationListBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DravoTec.NetIEClient.Annotation.SelectionList"/> class.
		/// </summary>
		/// <param name="annotations">The annotations that own the list.</param>
		public SelectionList(Annotations annotations)
			: base(annotations)
		{
		}

		internal void UpdateAll()
		{
			foreach (AnnotationObject i in this)
				i.Invalidate();
		}

		internal object GetAttribute(StdAttr attr, int index)
		{
			// Only the first item's value is returned and stands for the whole selection, so the
			// list must hold at least one item.
			AnnotationObject i = this[0];
			return i.GetStdAttribute(attr, index);
		}

		internal void SetAttribute(StdAttr attr, int index, object value)
		{
			foreach (AnnotationObject i in this)
				i.SetStdAttribute(attr, index, value);
		}

		internal void SetUIObject(IUIObject uiObject)
		{
			foreach (AnnotationObject i in this)
				i.ExternalUIObject = uiObject;
		}

		internal Rectangle GetBounds()
		{
			// Hidden items are skipped, and an empty rectangle means that nothing has been
			// gathered yet. For example, visible bounds (0,0,10,10) and (20,5,10,10) give
			// (0,0,30,15).
			Rectangle union = Rectangle.Empty;
			foreach (AnnotationObject i in this)
			{
				if (!i.Visible)
					continue;
				Rectangle bounds = i.Bounds;
				if (!union.IsEmpty)
					union = Rectangle.Union(union, bounds);
				else
					union = bounds;
			}
			return union;
		}

		internal void ApplyOffset(int dx, int dy, bool commit, bool refresh)
		{
			foreach (AnnotationObject i in this)
				i.MoveBy(dx, dy, commit, refresh);
		}

		internal void DrawAll(IGraphicsEx gx)
		{
			foreach (AnnotationObject i in this)
				i.Paint(gx);
		}

		internal void PaintDragFrames(IGraphicsEx gx)
		{
			// A SecurityException is swallowed, which ends the loop, so items after the failing
			// one get no drag frame.
			try
			{
				foreach (AnnotationObject i in this)
					i.PaintDragFrame(gx);
			}
			catch (System.Security.SecurityException)
			{
			}
		}

		internal void FlipAll(bool horizontal, int center)
		{
			foreach (AnnotationObject i in this)
				i.FlipBounds(horizontal, center);
		}

		internal void RotateAll(bool clockwise, Point center)
		{
			foreach (AnnotationObject i in this)
				i.RotateBounds(clockwise, center);
		}

		internal void ResizeAll(int dx, int dy, bool commit, HitFlag hitFlag)
		{
			foreach (AnnotationObject i in this)
				i.ResizeBy(dx, dy, commit, hitFlag);
		}

		internal void SetAttachMode(AttachMode attachMode)
		{
			foreach (AnnotationObject i in this)
				i.SetAttach(attachMode, null);
		}
	}
}
