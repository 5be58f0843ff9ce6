#define TRACE
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Policy;
using System.Windows.Forms;

namespace DravoTec.NetIEClient.Annotation

{
	using Internal;
	#region Annotations
	/// <summary>
	/// Chart extension that manages the annotation objects drawn on a chart.
	/// </summary>
	[ToolboxItem(false)]
	[DefaultProperty("Chart")]
	public class Annotations : Component, IExtensionX, IPaintX, IPersistable, IMouseX, IKeyboardX
	{
		#region Fields
		private AnnotationList m_alsAnnotationList;
		private AnnotationToolBar m_tbToolBar;
		private ResourceSet m_rsStrings;
		private Chart m_cChart;
		private Bitmap m_bmpImage;
		private Graphics m_mgGraphics;
		#endregion
		#region Constructors and destructors
		// --- Constructors and destructors ---
		/// <summary>
		/// Default constructor
		/// </summary>
		public Annotations()
		{
			m_alsAnnotationList = new AnnotationList(this);
			m_tbToolBar = new AnnotationToolBar(this);
		}

		/// <summary>
		/// Dispose of resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (IDisposable ao in m_alsAnnotationList)
					ao.Dispose();

				m_alsAnnotationList.Clear();
				m_alsAnnotationList.Selection.Clear();

				if (m_rsStrings != null)
					m_rsStrings.Dispose();

				if (m_tbToolBar != null)
				{
					m_tbToolBar.Shutdown();
					m_tbToolBar = null;
				}

				if (m_mgGraphics != null)
				{
					m_mgGraphics.Dispose();
					m_mgGraphics = null;
				}

				if (m_bmpImage != null)
				{
					m_bmpImage.Dispose();
					m_bmpImage = null;
				}

				m_cChart = null;
			}
			base.Dispose(disposing);
		}
		#endregion
		#region IPersistable Members

		/// <summary>
		/// Reads or writes the extension's settings, depending on fSave. The same sequence of
		/// Serialize calls runs in both directions, so the order of the named entries must not
		/// change.
		/// </summary>
		void IPersistable.Serialize(bool fSave, IPersistBase psData)
		{
			int iExistingVersion = 0;
			int iFileVersion = psData.FileVersion;

			// "_Build" is only read or written when flag 2 is clear. When it is skipped,
			// iExistingVersion stays 0 and 0 becomes the file version for the entries that follow.
			if ((psData.Flags & (ObjFlags) 2) == 0)
				psData.Serialize("_Build", ref iExistingVersion, iExistingVersion);

			// The nested entries are serialized under this extension's own version. The caller's
			// version is kept in iFileVersion and put back after the toolbar state.
			psData.FileVersion = iExistingVersion;
			FileContents fFlags = (FileContents) psData.FileContents;
			// The annotation list is exchanged only when the file contents include Annotations. The
			// default colours and the Enabled flag below are exchanged in every case.
			if ((fFlags & FileContents.Annotations) != 0)
				m_alsAnnotationList = (AnnotationList) psData.Serialize("List", m_alsAnnotationList, null, (ObjFlags) 580);

			psData.Serialize("DefaultFillColor", ref m_alsAnnotationList.DefaultColor);
			psData.Serialize("DefaultBorderColor", ref m_alsAnnotationList.DefaultBorderColor);
			// The "Enabled" entry stores IsUIEnabled, the flag that the EnableUI property exposes.
			psData.Serialize("Enabled", ref m_alsAnnotationList.IsUIEnabled, false);

			m_tbToolBar.SerializeState(fSave, psData);

			// The caller's version must be restored even if settings were written above, because
			// the caller keeps using psData after this returns.
			psData.FileVersion = iFileVersion; // restore

			// Ensure that the object properties are coherent
			if (!fSave)
				m_alsAnnotationList.Annotations = this;
		}
		#endregion
		#region Public and internal properties

		// --- Public and internal properties ---
		internal Graphics MeasureGraphics
		{
			// Creates the 1x1 bitmap and Graphics on first use and reuses them afterwards. Dispose
			// releases both, the Graphics before the bitmap it draws into.
			get
			{
				if (m_mgGraphics == null)
				{
					m_bmpImage = new Bitmap(1, 1);
					m_mgGraphics = Graphics.FromImage(m_bmpImage);
				}
				return m_mgGraphics;
			}
		}

		internal string FormatCurrentIndex()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", m_alsAnnotationList.CurrentObjectIndex);
		}

		/// <summary>
		/// The Chart object to which this collection is attached
		/// </summary>
		[Browsable(false)]
		public Chart Chart
		{
			get
			{
				return m_cChart;
			}
			set
			{
				// Setting the same chart again does nothing. The chart's Extensions collection
				// does the attaching and detaching, so m_cChart is assigned only in
				// IExtensionX.Attach, not here.
				if (m_cChart != value)
				{
					if (m_cChart != null)
						m_cChart.Extensions.Remove(this);

					if (value != null)
						value.Extensions.Add(this);
				}
			}
		}

		/// <summary>
		/// The type of annotation object to be created when the user drags the mouse. 
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Type NewObjectType
		{
			get
			{
				return m_alsAnnotationList.AnnotationType;
			}
			set
			{
				m_alsAnnotationList.AnnotationType = value;

				m_tbToolBar.UpdateCommandStates();
			}
		}

		/// <summary>
		/// Gets the annotation list
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationList List
		{
			get
			{
				return m_alsAnnotationList;
			}
		}	

		/// <summary>
		/// Gets the selected annotation list
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationListBase SelectionList
		{
			get
			{
				return m_alsAnnotationList.Selection;
			}
		}

		/// <summary>
		/// Defines whether the annotation UI interface is active. The UI interface includes the toolbar 
		/// and the ability to edit and create new annotation objects.
		/// </summary>
		[DefaultValue(false)]
		public bool EnableUI
		{
			get
			{
				return m_alsAnnotationList.IsUIEnabled;
			}
			set
			{
				m_alsAnnotationList.IsUIEnabled = value;

				m_tbToolBar.UpdateCommandStates();
			}
		}

		/// <summary>
		/// The chart annnotation commands toolbar.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ToolBar ToolBar
		{
			get
			{
				return m_tbToolBar.GetToolBar();
			}
		}
	
		/// <summary>
		/// The chart annotation commands list (used by the toolbar and the context menu).
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public CommandCollection Commands
		{
			get
			{
				return m_tbToolBar.GetCommands();
			}
		}

		/// <summary>
		/// Sets the default fill color for new annotation objects.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color DefaultFillColor
		{
			get
			{
				return m_alsAnnotationList.DefaultColor;
			}
			set
			{
				m_alsAnnotationList.DefaultColor = value;

				m_tbToolBar.UpdateCommandStates();
			}
		}
		
		/// <summary>
		/// Sets the default outline color for new annotation objects.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Color DefaultBorderColor
		{
			get
			{
				return m_alsAnnotationList.DefaultBorderColor;
			}
			set
			{
				m_alsAnnotationList.DefaultBorderColor = value;

				m_tbToolBar.UpdateCommandStates();
			}
		}

		/// <summary>
		/// Defines whether the annotation needs to be serialized. true to serialize the annotation object.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDirty
		{
			get
			{
				return m_alsAnnotationList.modified;
			}
			set
			{
				m_alsAnnotationList.modified = value;
			}
		}
		#endregion
		#region Public and internal methods

		// --- Public and internal methods ---

		/// <summary>
		/// Determines whether a point lies within an annotation
		/// </summary>
		/// <param name="x">X coordinate</param>
		/// <param name="y">Y coordinate</param>
		/// <returns>The annotation object found at the point, or null</returns>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AnnotationObject HitTest(int x, int y)
		{
			HitFlag hf = HitFlag.NoHit;
			return List.HitTest(new Point(x, y), ref hf);
		}

		#endregion
		#region Public events

		// --- Public and internal events ---
		/// <summary>
		/// Occurs when the mouse button is pressed over an annotation
		/// </summary>
		public event MouseEventHandler MouseDown;

		/// <summary>
		/// Occurs when the mouse button is released over an annotation
		/// </summary>
 		public event MouseEventHandler MouseUp;

		/// <summary>
		/// Occurs when the mouse is moved over an annotation
		/// </summary>
		public event MouseEventHandler MouseMove;
	
		/// <summary>
		/// Occurs when a new annotation object is created
		/// </summary>
		public event AnnotationEventHandler ObjectCreated;

		/// <summary>
		/// Occurs when the selection changes 
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Occurs when a selection is deleted 
		/// </summary>
		public event EventHandler SelectionDeleted;

		/// <summary>
		/// Occurs when the <see cref="AnnotationObject"/> is clicked
		/// </summary>
		private event AnnotationEventHandler Click;

		/// <summary>
		/// Occurs when the user click on a command button
		/// </summary>
		public event AnnotationCommandEventHandler InternalCommand;

		/// <summary>
		/// Occurs when the user click on a command button
		/// </summary>
		public event AnnotationCommandEventHandler UserCommand;

		#endregion
		#region Protected methods

		// --- Protected and internal methods ---
		/// <summary>
		/// Raises the <see cref="MouseDown"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnMouseDown(MouseEventArgs e)
		{
			if (MouseDown != null) MouseDown(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MouseUp"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnMouseUp(MouseEventArgs e)
		{
			if (MouseUp != null) MouseUp(this, e);
		}

		/// <summary>
		/// Raises the <see cref="MouseMove"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnMouseMove(MouseEventArgs e)
		{
			if (MouseMove != null) MouseMove(this, e);
		}

		/// <summary>
		/// Raises the <see cref="ObjectCreated"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnObjectCreated(AnnotationEventArgs e)
		{
			if (ObjectCreated != null) ObjectCreated(this, e);
		}

		/// <summary>
		/// Raises the <see cref="SelectionChanged"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null) SelectionChanged(this, e);
		}

		/// <summary>
		/// Raises the <see cref="SelectionDeleted"/> event
		/// </summary>
		/// <param name="e"></param>
		protected internal virtual void OnSelectionDeleted(EventArgs e)
		{
			if (SelectionDeleted != null) SelectionDeleted(this, e);
		}

		/// <summary>
		/// Raises the <see cref="InternalCommand"/> event
		/// </summary>
		/// <param name="e">Contains the data needed by the event handlers</param>
		protected internal virtual void OnInternalCommand(AnnotationCommandEventArgs e)
		{
			if (InternalCommand != null) InternalCommand(this, e);
		}

		/// <summary>
		/// Raises the <see cref="UserCommand"/> event
		/// </summary>
		/// <param name="e">Contains the data needed by the event handlers</param>
		protected internal virtual void OnUserCommand(AnnotationCommandEventArgs e)
		{
			if (UserCommand != null) UserCommand(this, e);
		}

		/// <summary>
		/// Raises the <see cref="Click"/> event
		/// </summary>
		/// <param name="e">Contains the data needed by the event handlers</param>
		protected internal virtual void OnClick(AnnotationEventArgs e)
		{
			if (Click != null) Click(this, e);
		}
		#endregion
		#region IExtensionX members

		/// <summary>
		/// A null container detaches the toolbar. Every annotation is re-owned in both cases. The
		/// return value is true only when detaching.
		/// </summary>
		bool IExtensionX.Attach(IContainerX container)
		{
			if (container == null)
				m_tbToolBar.DetachFromContainer();
			else
				m_tbToolBar.AttachToContainer(container);

			// Any container that is not a Chart leaves m_cChart null. Container, commands and
			// hyperlink navigation then see no chart.
			m_cChart = container as Chart;
			foreach (AnnotationObject ao in m_alsAnnotationList)
				ao.SetOwner(this);

			return (container == null);
		}

		ExtensionInfo IExtensionX.ExtensionInfo
		{
			get
			{
				ExtensionInfo ei = new ExtensionInfo();
				ei.Name = "Annotation";
				ei.Version = 0;
				return ei;
			}
		}

		/// <summary>
		/// Expects exactly one string holding an index into List. Any other count returns null.
		/// Int32.Parse throws on text that is not a number.
		/// </summary>
		IUIObject IExtensionX.GetUIObjectFromString(string[] probs)
        {
            int i;
            if (probs.Length != 1)
                return null;
            i = Int32.Parse(probs[0]);
			
			return List[i];
		}

		bool IExtensionX.InitializeCommands(CommandCollection coll)
		{
			// Toolbar commands are added only while a chart is attached and EnableUI is on.
			// Returning false leaves the collection to other extensions too.
			if (m_cChart != null && m_alsAnnotationList.IsUIEnabled)
				m_tbToolBar.AddToolBarCommand(coll);

			return false;
		}

		#endregion
		#region IPaintX members

		bool IPaintX.PaintBackground(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis)
		{
			return false;
		}

		bool IPaintX.PaintBefore(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis)
		{
			// Annotations are painted twice per chart paint. The fourth argument is true for the
			// pass before the chart and false for the pass after it.
			m_alsAnnotationList.PaintAnnotations(g, rc, invert, true, yAxis, xAxis);
			return false;
		}

		bool IPaintX.PaintAfter(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis)
		{
			m_alsAnnotationList.PaintAnnotations(g, rc, invert, false, yAxis, xAxis);
			return false;
		}

		bool IPaintX.PaintRecalc(IGraphicsEx g, Rectangle rc, bool invert)
		{
			return false;
		}

		#endregion
		#region IMouseX members

		bool IMouseX.MouseDown(MouseEventArgs e)
		{
			// With EnableUI on, single clicks select or modify. Double clicks release a capture or
			// report whether something is hit. With EnableUI off, a left click can only follow a
			// hyperlink.
			if (m_alsAnnotationList.IsUIEnabled)
			{
				OnMouseDown(e); // forward to user

				Keys kbKey = Control.ModifierKeys;
				bool fHandled = false;

				if (e.Clicks <= 1)
				{
					switch (e.Button)
					{
						case MouseButtons.Left:
							// TrySelectAt reads the shared HitAnnotation and CurrentHitFlag state.
							// That state is set by ProcessMouseMove during the previous mouse
							// move.
							fHandled = TrySelectAt(e.X, e.Y, kbKey);
							break;
						case MouseButtons.Right:
							fHandled = TryModifySelection(e.X, e.Y, kbKey);
							break;
						default:
							break;
					}
				}
				else
				{
					switch (e.Button)
					{
						case MouseButtons.Left:
							fHandled = ReleaseCapture(e.X, e.Y, kbKey);
							break;
						case MouseButtons.Right:
							fHandled = DragMode(e.X, e.Y, kbKey);
							break;
						default:
							break;
					}
				}
				return fHandled;
			}

			if (e.Button == MouseButtons.Left)
			{
				AnnotationObject aoObj = HitTest(e.X, e.Y);
				return FollowLink(aoObj, false);
			}
			return false;
		}

		bool IMouseX.MouseUp(MouseEventArgs e)
		{
			bool fHandled = false;

			if (m_alsAnnotationList.IsUIEnabled)
			{
				Keys kbKey = Control.ModifierKeys;
				OnMouseUp(e); // forward to user

				switch (e.Button)
				{
					case MouseButtons.Left:
						fHandled = CompleteCreation(e.X, e.Y, kbKey);
						break;
					case MouseButtons.Right:
						fHandled = OpenContextMenu(e.X, e.Y, kbKey);
						break;
				}
				return fHandled;
			}

			return false;
		}

		/// <summary>
		/// While EnableUI is on, the move is handed to the list only when no object is hit or the
		/// hit object can be moved or resized. Otherwise the move falls through to the hyperlink
		/// path.
		/// </summary>
		bool IMouseX.MouseMove(MouseEventArgs e)
		{
			AnnotationObject aoObj = HitTest(e.X, e.Y);

			if (m_alsAnnotationList.IsUIEnabled &&
				((aoObj == null) || aoObj.AllowModify || aoObj.AllowMove))
			{
				OnMouseMove(e); // forward to user

				Point pt = new Point(e.X, e.Y);
				Keys kbKey = Control.ModifierKeys;
				if (m_alsAnnotationList.ProcessMouseMove(pt, (kbKey & Keys.Shift) == Keys.Shift))
				{
					return true;
				}
				return false;
			}

			if (FollowLink(aoObj, true))
			{
				UpdateCursor();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Setting the cursor can throw SecurityException under restricted permissions. The cursor
		/// is then left as it was.
		/// </summary>
		void UpdateCursor()
		{
			try
			{
				((Control) Container.Window).Cursor = Cursors.Hand;
			}
			catch (SecurityException) {}
		}

		#endregion
		#region Mouse Down Events

		// --- Mouse events ---

		internal bool TrySelectAt(int x, int y, Keys kbKey)
		{
			Point ptPt = new Point(x, y);
			AnnotationObject aoLocatedObject = null;

			// A captured grab point on the hit object starts a drag from here. Nothing new is
			// created or selected in this case.
			if (m_alsAnnotationList.HitAnnotation != null &&
				((m_alsAnnotationList.CurrentHitFlag & HitFlag.Capture) == HitFlag.Capture))
			{
				// allow dragging of grab points
				m_alsAnnotationList.HitAnnotation.GetHitFlag(x, y);
				m_alsAnnotationList.DragStart = m_alsAnnotationList.LastMousePosition = ptPt;
				return true;
			}

			// A null result means no new object was created, for example because no creation type
			// is set. The click then acts on existing objects.
			aoLocatedObject = m_alsAnnotationList.CreateAnnotation(m_alsAnnotationList.AnnotationType, x, y, 0, 0);
			if (aoLocatedObject != null)
			{
				m_alsAnnotationList.HitAnnotation = aoLocatedObject; 
				// The hit flag is reset to a fixed state for a new object. The object's own
				// grab-point flag at the click position is then ORed in.
				m_alsAnnotationList.CurrentHitFlag = (HitFlag) 2662;
				m_alsAnnotationList.CurrentHitFlag |= m_alsAnnotationList.HitAnnotation.GetHitFlag(x, y); 
			}
			else
			{
				AnnotationObject aoSelected = m_alsAnnotationList.HitAnnotation;
				if (aoSelected != null && !aoSelected.AllowModify && !aoSelected.AllowMove)
				{
					if (FollowLink(aoSelected, false))
						return true;
				}
			}

			if (m_alsAnnotationList.ProcessMouseDown(ptPt, kbKey == Keys.Shift))
				return true;

			// Without Shift, a click that nothing handles clears the selection.
			if ((kbKey & Keys.Shift) != Keys.Shift)
			{
				// clear the selection
				m_alsAnnotationList.ClearActiveObject();
				OnSelectionChanged(EventArgs.Empty);
				m_tbToolBar.UpdateCommandStates();
			}
			return false;
		}

		internal bool TryModifySelection(int x, int y, Keys kbKey)
		{
			if (m_alsAnnotationList.HitAnnotation != null)
			{
				if ((m_alsAnnotationList.CurrentHitFlag & HitFlag.Modify) == HitFlag.Modify)
				{
					m_alsAnnotationList.UpdateSelection(m_alsAnnotationList.HitAnnotation, (kbKey & Keys.Shift) == Keys.Shift, true);
					OnSelectionChanged(EventArgs.Empty);
					return true;
				}
			}
			return false;
		}

		internal bool ReleaseCapture(int x, int y, Keys kbKey)
		{
			if ((m_alsAnnotationList.CurrentHitFlag & HitFlag.Capture) == HitFlag.Capture)
			{
				// Clears only the Capture bit of the hit flag and keeps the others.
				m_alsAnnotationList.CurrentHitFlag &= ~HitFlag.Capture;

				CompleteCreation(x, y, kbKey);
				return true;
			}
			return FollowLink(m_alsAnnotationList.HitAnnotation, false);
		}

		internal bool DragMode(int x, int y, Keys kbKey)
		{
			if (m_alsAnnotationList.HitAnnotation != null)
				return true;

			return false;
		}

		#endregion
		#region Mouse Up Events

		/// <summary>
		/// Finishes a mouse gesture. ObjectCreated is raised only when a creation type was pending.
		/// The pending type is then reset to null, so each tool creates one object.
		/// </summary>
		internal bool CompleteCreation(int x, int y, Keys kbKey)
		{
			Point ptPt = new Point(x, y);

			if (!m_alsAnnotationList.ProcessMouseEvent(ptPt, kbKey == Keys.Shift))
				return false;

			// check if a new object was created
			if (m_alsAnnotationList.AnnotationType != null)
				OnObjectCreated(new AnnotationEventArgs(m_alsAnnotationList.HitAnnotation));

			OnSelectionChanged(EventArgs.Empty);
			m_alsAnnotationList.AnnotationType = null;

			m_tbToolBar.UpdateCommandStates();
			return true;
		}

		internal bool OpenContextMenu(int x, int y, Keys kbKey)
		{
			Point ptPt = Point.Empty;

			// The context menu is shown only when the mouse is over an object that can be
			// modified. Otherwise the right button is left to the chart.
			if (m_alsAnnotationList.HitAnnotation != null &&
				((m_alsAnnotationList.CurrentHitFlag & HitFlag.Modify) != 0))
			{
				ptPt.X = x;
				ptPt.Y = y;
				m_tbToolBar.ShowContextMenu(ptPt, AnnotationMenuTarget.Selection);
				m_tbToolBar.UpdateCommandStates();
				return true;
			}
			return false;
		}

		#endregion
		#region Mouse Up
		/// <summary>
		/// Follows an object's hyperlink if it has a non-empty one. A null object or link returns
		/// false. fHover is passed to the container unchanged.
		/// </summary>
		bool FollowLink(AnnotationObject aoObj, bool fHover)
		{
			Link lnk = null;
			if (aoObj != null)
				lnk = aoObj.Link;

			if (lnk != null && !((ILink) lnk).IsEmpty)
			{
				Container.NavigateToHyperlink(lnk, fHover);
				return true;
			}
			return false;
		}

		#endregion
		#region IKeyboardX members

		bool IKeyboardX.KeyDown(KeyEventArgs e)
		{
			if (m_alsAnnotationList.IsUIEnabled)
			{
				// KeyData includes modifier bits and KeyCode does not. Ctrl is therefore tested on
				// KeyData and the key itself on KeyCode.
				Keys kbCtrlKey = e.KeyData;
				Keys kbKey = e.KeyCode;
				bool fControl = false;
				AnnotationObject aoObj = null;
				Point pt = Point.Empty;

				if ((kbCtrlKey & Keys.Control) != 0)
				{
					fControl = true;
				}
				switch (kbKey)
				{
					case Keys.Escape:
						if (m_alsAnnotationList.ProcessMouseInteraction(pt, false, true))
							return true;
						break;

					case Keys.Insert:
						{
							Control ctlWindow = (Control) Container.Window;
							// Insert creates a 50x50 object of the current type at the mouse
							// position. The position is converted to client coordinates first. The
							// key counts as handled even when nothing is created.
							pt = ctlWindow.PointToClient(Control.MousePosition);
							if ((aoObj = m_alsAnnotationList.CreateAnnotation(m_alsAnnotationList.AnnotationType, pt.X, pt.Y, 50, 50)) != null)
							{
								OnObjectCreated(new AnnotationEventArgs(aoObj));
								m_alsAnnotationList.UpdateSelection(aoObj, false, false);
								OnSelectionChanged(EventArgs.Empty);
								m_tbToolBar.UpdateCommandStates();
							}
							return true;
						}

					case Keys.Delete:
						if (m_alsAnnotationList.DeleteSelected())
						{
							OnSelectionDeleted(EventArgs.Empty);
							m_tbToolBar.UpdateCommandStates();
							return true;
						}
						break;

					default:
						break;
				}
				// The clipboard keys are checked in a second switch. They always return false, so
				// the chart still sees them.
				switch (kbKey)
				{

					case Keys.C:
						if (fControl)  // CTRL+C
						{
							m_alsAnnotationList.CopyToClipboard();
						}

						break;
					case Keys.V:
						if (fControl)  // CTRL+V
						{
							m_alsAnnotationList.PasteFromClipboard();
						}

						break;

					case Keys.X:
						if (fControl)  // CTRL+X
						{
							m_alsAnnotationList.CopyToClipboard();
							// Ctrl+X raises SelectionDeleted whatever DeleteSelected returns. The
							// toolbar state is not refreshed here, unlike after the Delete key.
							m_alsAnnotationList.DeleteSelected();
							OnSelectionDeleted(EventArgs.Empty);
						}

						break;

					default:
						break;
				}
			}
			return false;
		}

		bool IKeyboardX.KeyUp(KeyEventArgs e)
		{
			return false;
		}

		bool IKeyboardX.SetFocus(bool hasFocus)
		{
			return false;
		}

		#endregion
		#region Private methods

		// --- Private methods ---
		internal static string QualifyResourceName(string strName)
		{
			return typeof(Annotations).Namespace + "." + strName;
		}

		internal static ResourceManager CreateResourceManager(string strName, Type type)
		{
			return new ResourceManager(QualifyResourceName(strName), typeof(Annotations).Assembly, type);
		}

		internal ResourceSet LoadResourceSet(string strName, Type type)
		{
			ResourceManager rmManager = CreateResourceManager(strName, type);
			// Fetches the resource set for the current UI culture. It is created if needed and may
			// fall back to the parent culture.
			return rmManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
		}

		internal void EnsureStrings()
		{
			if (m_rsStrings == null)
				m_rsStrings = LoadResourceSet("Strings", null);
		}

		internal string GetLocalizedString(string strKey)
		{
			if (m_rsStrings == null)
				EnsureStrings();

			// GetString returns null for a key that is not in the set.
			return m_rsStrings.GetString(strKey);
		}
		#endregion
		#region On* handlers

		internal IContainerX Container
		{
			get { return m_cChart; }
		}

		internal bool HasEvent
		{
			get { return (Click != null); }
		}
		#endregion
	}
	#endregion
}
