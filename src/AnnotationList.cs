using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	#region AnnotationList
	/// <summary>
	/// The annotations of a chart in drawing order, with the selection, the mouse gesture in
	/// progress, the type and colours of new objects and the exchange with the clipboard.
	/// </summary>
	public class AnnotationList : AnnotationListBase
	{
		// Cursors by the cursor code in the low three bits of a hit flag.
		static readonly Cursor[] hitCursors =
		{
			Cursors.Default, Cursors.SizeAll, Cursors.SizeWE, Cursors.SizeNS,
			Cursors.SizeNWSE, Cursors.SizeNESW, Cursors.Cross, Cursors.IBeam
		};

		public AnnotationList(Annotations annotations)
			: base(annotations)
		{
			this.selection = new SelectionList(annotations);
		}

		#region fields

		SelectionList selection;
		bool tracking;			// a press started a gesture that the release ends
		Size plotSize;			// plot area size at the last paint

		internal Type AnnotationType;		// type of the next object drawn, null for none
		internal Color DefaultColor = Color.White;
		internal Color DefaultBorderColor = Color.Black;
		internal bool IsUIEnabled;		// Annotations.EnableUI
		internal AnnotationObject HitAnnotation;	// object under the mouse, or being dragged
		internal HitFlag CurrentHitFlag;	// what a press on HitAnnotation does
		internal Point DragStart;
		internal Point LastMousePosition;
		internal int CurrentObjectIndex;	// index of the object being painted

		#endregion

		#region properties

		/// <summary>
		/// The selected annotations.
		/// </summary>
		public SelectionList Selection
		{
			get { return this.selection; }
		}

		/// <summary>
		/// Hands the new owner to the selection and to every annotation.
		/// </summary>
		internal override Annotations Annotations
		{
			get { return base.Annotations; }
			set
			{
				base.Annotations = value;
				this.selection.Annotations = value;
				foreach (AnnotationObject annObj in this)
					annObj.SetOwner(value);
			}
		}

		#endregion

		#region painting

		/// <summary>
		/// Paints the annotations of one pass, before or after the chart, and the selection's
		/// handles after it. When the plot area has changed size since the last paint, every
		/// annotation follows it first.
		/// </summary>
		internal void PaintAnnotations(IGraphicsEx gx, Rectangle rc, bool invert, bool before, int yAxis, int xAxis)
		{
			if (before)
			{
				if (!this.plotSize.IsEmpty && this.plotSize != rc.Size)
				{
					foreach (AnnotationObject annObj in this)
						annObj.ApplyZoom(new Point(rc.Width, rc.Height), new Point(this.plotSize.Width, this.plotSize.Height));
				}
				this.plotSize = rc.Size;
			}
			for (int i = 0; i < this.Count; ++i)
			{
				if (this[i].PaintBefore != before)
					continue;
				this.CurrentObjectIndex = i;
				this[i].Paint(gx);
			}
			if (!before)
			{
				foreach (AnnotationObject annObj in this.selection)
					annObj.PaintHandles(gx);
			}
		}

		/// <summary>
		/// Repaints the selection where it is now.
		/// </summary>
		internal void Draw(bool before)
		{
			this.selection.UpdateAll();
		}

		#endregion

		#region creation and selection

		/// <summary>
		/// Adds a new object of the given type at (x, y), width by height, in the default colours
		/// and open to every edit; null when no type is given. The size is applied as a resize, so
		/// that a polygon knows it is being drawn.
		/// </summary>
		internal AnnotationObject CreateAnnotation(Type type, int x, int y, int width, int height)
		{
			if (type == null)
				return null;
			AnnotationObject annObj = (AnnotationObject) Activator.CreateInstance(type);
			annObj.AllowFlags = AnnotationFlags.Selected | AnnotationFlags.Deletable | AnnotationFlags.Modifiable | AnnotationFlags.Color | AnnotationFlags.Edit;
			annObj.Color = this.DefaultColor;
			annObj.Border.Color = this.DefaultBorderColor;
			annObj.ObjectBounds = new Rectangle(x, y, 0, 0);
			this.Add(annObj);
			annObj.ResizeBy(width, height, true, HitFlag.SizeRight | HitFlag.SizeDown);
			annObj.Invalidate();
			return annObj;
		}

		/// <summary>
		/// Selects annObj. With add it joins the selection; with keep a selected object leaves the
		/// selection as it is; otherwise annObj alone is selected.
		/// </summary>
		internal void UpdateSelection(AnnotationObject annObj, bool add, bool keep)
		{
			if (!add && !(keep && this.selection.Contains(annObj)))
				this.ClearActiveObject();
			if (this.selection.Contains(annObj))
				return;
			this.selection.Add(annObj);
			annObj.SetSelected(true);
		}

		/// <summary>
		/// Empties the selection; removing an object from it closes its text editor.
		/// </summary>
		internal void ClearActiveObject()
		{
			while (this.selection.Count > 0)
			{
				AnnotationObject annObj = this.selection[0];
				this.selection.RemoveAt(0);
				annObj.SetSelected(false);
			}
		}

		/// <summary>
		/// Removes the selected objects from the list; false when nothing is selected.
		/// </summary>
		internal bool DeleteSelected()
		{
			if (this.selection.Count == 0)
				return false;
			foreach (AnnotationObject annObj in this.SelectedInOrder())
				this.Remove(annObj);
			// Deselecting repaints each object's area, handles included.
			this.ClearActiveObject();
			return true;
		}

		public bool IsAnythingSelected()
		{
			return this.selection.Count > 0;
		}

		public bool IsMultipleSelected()
		{
			return this.selection.Count > 1;
		}

		public bool IsGroupSelected()
		{
			foreach (AnnotationObject annObj in this.selection)
			{
				if (annObj is AnnotationGroup)
					return true;
			}
			return false;
		}

		// The selected objects in drawing order.
		AnnotationObject[] SelectedInOrder()
		{
			AnnotationObject[] selected = new AnnotationObject[this.selection.Count];
			int n = 0;
			foreach (AnnotationObject annObj in this)
			{
				if (this.selection.Contains(annObj))
					selected[n++] = annObj;
			}
			return selected;
		}

		#endregion

		#region mouse

		/// <summary>
		/// During a gesture the drag follows the mouse. Otherwise the selection's handles and then
		/// the objects are hit tested, from the top, and the cursor shows what a press would do;
		/// the result is kept for the next press.
		/// </summary>
		internal bool ProcessMouseMove(Point ptMouse, bool shift)
		{
			if (this.HitAnnotation != null && (this.tracking || (this.CurrentHitFlag & HitFlag.Capture) != 0))
			{
				this.LastMousePosition = ptMouse;
				this.Drag(false);
				return true;
			}
			HitFlag flag = HitFlag.NoHit;
			AnnotationObject hit = null;
			for (int i = this.selection.Count - 1; i >= 0 && hit == null; --i)
			{
				if ((flag = this.selection[i].HitTest(ptMouse)) != HitFlag.NoHit)
					hit = this.selection[i];
			}
			if (hit == null)
				hit = this.HitTest(ptMouse, ref flag);
			this.HitAnnotation = hit;
			this.CurrentHitFlag = hit != null ? flag : HitFlag.NoHit;
			// With a tool picked a press draws, which the cross shows.
			int cursor = this.AnnotationType != null ? (int) HitFlag.Border : (int) this.CurrentHitFlag & 7;
			((Control) this.Annotations.Container.Window).Cursor = hitCursors[cursor];
			return hit != null || this.AnnotationType != null;
		}

		/// <summary>
		/// Starts a gesture on the object under the mouse: a press on the text of a selected text
		/// opens its editor; any other press selects the object and may drag it.
		/// </summary>
		internal bool ProcessMouseDown(Point ptMouse, bool shift)
		{
			if (this.HitAnnotation == null)
				return false;
			AnnotationText text = this.HitAnnotation as AnnotationText;
			if (text != null && !shift && this.CurrentHitFlag == HitFlag.EditText && text.IsSelected())
			{
				text.Active = true;
				return true;
			}
			this.UpdateSelection(this.HitAnnotation, shift, true);
			this.DragStart = this.LastMousePosition = ptMouse;
			this.tracking = true;
			return true;
		}

		/// <summary>
		/// The release commits the gesture, unless the object keeps capturing the mouse.
		/// </summary>
		internal bool ProcessMouseEvent(Point ptMouse, bool shift)
		{
			if ((this.CurrentHitFlag & HitFlag.Capture) != 0)
				return false;
			return this.ProcessMouseInteraction(ptMouse, shift, false);
		}

		/// <summary>
		/// Ends the gesture in progress: commits the drag to ptMouse, or with cancel puts the
		/// object back and drops an object that was being drawn. False when there is none.
		/// </summary>
		internal bool ProcessMouseInteraction(Point ptMouse, bool shift, bool cancel)
		{
			if (this.HitAnnotation == null || !(this.tracking || (this.CurrentHitFlag & HitFlag.Capture) != 0))
				return false;
			this.LastMousePosition = cancel ? this.DragStart : ptMouse;
			this.Drag(!cancel);
			this.tracking = false;
			this.CurrentHitFlag &= ~HitFlag.Capture;
			if (cancel && this.AnnotationType != null)
			{
				this.selection.Remove(this.HitAnnotation);
				this.Remove(this.HitAnnotation);
			}
			return true;
		}

		/// <summary>
		/// Resizes HitAnnotation at a handle, or moves the selection, by the distance from
		/// DragStart to LastMousePosition; the change is kept when commit is set.
		/// </summary>
		void Drag(bool commit)
		{
			int dx = this.LastMousePosition.X - this.DragStart.X;
			int dy = this.LastMousePosition.Y - this.DragStart.Y;
			if ((this.CurrentHitFlag & HitFlag.FocusObject) != 0)
				this.HitAnnotation.ResizeBy(dx, dy, commit, this.CurrentHitFlag);
			else if ((this.CurrentHitFlag & HitFlag.Move) != 0)
				this.selection.ApplyOffset(dx, dy, commit, true);
			// The outline of an uncommitted drag lies outside the objects' bounds.
			this.Annotations.Container.Invalidate(((Control) this.Annotations.Container.Window).ClientRectangle);
		}

		#endregion

		#region commands

		/// <summary>
		/// Gives the selection palette colour index, or with nothing selected makes it the colour of
		/// new objects; fill picks the fill colour, otherwise the border colour.
		/// </summary>
		internal void SetPaletteColor(int index, bool fill)
		{
			Color color = this.Annotations.Container.GetPaletteColors()[index];
			if (this.IsAnythingSelected())
			{
				this.selection.SetAttribute(fill ? StdAttr.Color : StdAttr.BorderColor, 0, color);
				this.Draw(false);
			}
			else if (fill)
				this.Annotations.DefaultFillColor = color;
			else
				this.Annotations.DefaultBorderColor = color;
		}

		/// <summary>
		/// Puts the selected objects on top, keeping their order.
		/// </summary>
		internal void SelectedToFront()
		{
			foreach (AnnotationObject annObj in this.SelectedInOrder())
			{
				this.Remove(annObj);
				this.Add(annObj);
			}
			this.Draw(false);
		}

		/// <summary>
		/// Puts the selected objects at the bottom, keeping their order.
		/// </summary>
		internal void SelectedToBack()
		{
			AnnotationObject[] selected = this.SelectedInOrder();
			for (int i = selected.Length - 1; i >= 0; --i)
			{
				this.Remove(selected[i]);
				this.Insert(0, selected[i]);
			}
			this.Draw(false);
		}

		/// <summary>
		/// Makes one group of the selected objects, drawn where the topmost of them was.
		/// </summary>
		internal void GroupSelected()
		{
			if (!this.IsMultipleSelected())
				return;
			AnnotationObject[] members = this.SelectedInOrder();
			int index = this.IndexOf(members[members.Length - 1]) - members.Length + 1;
			this.ClearActiveObject();
			foreach (AnnotationObject annObj in members)
				this.Remove(annObj);
			AnnotationGroup group = new AnnotationGroup(members);
			this.Insert(index, group);
			this.UpdateSelection(group, false, false);
		}

		/// <summary>
		/// Puts the members of each selected group back in its place, selected.
		/// </summary>
		internal void UngroupSelected()
		{
			for (int i = this.selection.Count - 1; i >= 0; --i)
			{
				AnnotationGroup group = this.selection[i] as AnnotationGroup;
				if (group == null)
					continue;
				this.selection.RemoveAt(i);
				group.SetSelected(false);
				int index = this.IndexOf(group);
				this.Remove(group);
				foreach (AnnotationObject annObj in group.List)
				{
					this.Insert(index++, annObj);
					this.UpdateSelection(annObj, true, true);
				}
			}
		}

		#endregion

		#region clipboard

		/// <summary>
		/// Puts the selected objects on the clipboard, as a stream written by the host's
		/// persistence.
		/// </summary>
		internal void CopyToClipboard()
		{
			if (!this.IsAnythingSelected())
				return;
			MemoryStream stream = new MemoryStream();
			new PersistStream(stream, true).Serialize("Selection", this.selection);
			Clipboard.SetDataObject(new DataObject(typeof(StreamRewinder).FullName, new StreamRewinder(stream)));
		}

		/// <summary>
		/// Adds copies of the objects on the clipboard, in their places, and selects them. Does
		/// nothing when the clipboard holds no annotations.
		/// </summary>
		internal void PasteFromClipboard()
		{
			IDataObject data = Clipboard.GetDataObject();
			StreamRewinder rewinder = data == null ? null : data.GetData(typeof(StreamRewinder)) as StreamRewinder;
			if (rewinder == null)
				return;
			SelectionList pasted = new SelectionList(null);
			new PersistStream(rewinder.RewindAndGet(), false).Serialize("Selection", pasted);
			this.ClearActiveObject();
			foreach (AnnotationObject annObj in pasted)
			{
				this.Add(annObj);
				this.UpdateSelection(annObj, true, true);
			}
		}

		#endregion
	}
	#endregion
}
