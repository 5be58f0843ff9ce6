/*
 * Merges several annotation objects into one, holding them in a SelectionList and sending
 * attribute reads and writes, painting, hit testing, moves, flips, rotations, zooms and owner
 * changes on to them, mostly after the base class has handled the group's own rectangle. The
 * group's rectangle comes from the selection's bounds in RecalcBounds or grows to take in each
 * member added by AddAndExpandBounds. SetBounds rescales every member from the old group rectangle
 * to the new one, which is how resizing reaches members. IntPaint draws nothing; members draw
 * through the selection. StreamRewinder wraps a stream and hands it back sought to its start.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation {
	/// <summary>
	/// RewindAndGet gives a held null stream back as null without seeking; otherwise each call
	/// returns the stream positioned at offset 0.
	/// </summary>
	[Serializable]
	internal class StreamRewinder {
		internal Stream stream;
		public StreamRewinder(Stream stream) {
			this.stream = stream;
		}
		public Stream RewindAndGet() {
			if (stream != null) {
				stream.Seek(0L, SeekOrigin.Begin);
			}
			return stream;
		}
	}

	public sealed class AnnotationGroup : AnnotationObject {
		internal SelectionList selection;

		public AnnotationGroup() {
			selection = new SelectionList(null);
		}

		/// <summary>
		/// Members are added in array order and the group rectangle then set from them; a null
		/// array throws on Length.
		/// </summary>
		public AnnotationGroup(AnnotationObject[] annotationObjects) : this() {
			for (int i = 0; i < annotationObjects.Length; i++) {
				selection.Add(annotationObjects[i]);
			}
			RecalcBounds();
		}

		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r) {
		}

		internal override bool ApplyZoom(Point newSize, Point oldSize) {
			bool changed = base.ApplyZoom(newSize, oldSize);
			foreach (AnnotationObject member in selection) {
				// The |= keeps every member zooming even after an earlier change; the result is
				// true when the group or any member changed.
				changed |= member.ApplyZoom(newSize, oldSize);
			}
			return changed;
		}

		internal override void RestoreBounds() {
			base.RestoreBounds();
			foreach (AnnotationObject member in selection) {
				member.RestoreBounds();
			}
		}

		/// <summary>
		/// The grown rectangle is written to ObjectRect, BaseRectangle and DisplayBounds so all
		/// three agree.
		/// </summary>
		internal void AddAndExpandBounds(AnnotationObject member) {
			selection.Add(member);
			Rectangle added = member.Bounds;
			Rectangle bounds = ObjectRect;
			// A left or top edge that moves out takes the extent with it, so the right and bottom
			// edges stay where they were.
			if (added.X < bounds.X) {
				// With bounds at X=10, Width=20 (right 30) and a member at X=5, Width becomes 25
				// and X 5, leaving the right edge at 30.
				bounds.Width += bounds.X - added.Left;
				bounds.X = added.Left;
			}
			if (added.Y < bounds.Y) {
				bounds.Height += bounds.Y - added.Top;
				bounds.Y = added.Top;
			}
			if (added.Right > bounds.Right) {
				// Right and bottom growth is measured from the left or top edge already moved
				// above.
				bounds.Width = added.Right - bounds.Left;
			}
			if (added.Bottom > bounds.Bottom) {
				bounds.Height = added.Bottom - bounds.Top;
			}
			ObjectRect = bounds;
			BaseRectangle = bounds;
			DisplayBounds = bounds;
		}

		public AnnotationListBase List {
			get {
				return selection;
			}
		}

		public override Line Border {
			get {
				return (Line)selection.GetAttribute(StdAttr.Border, 0);
			}
			set {
				selection.SetAttribute(StdAttr.Border, 0, value);
			}
		}

		public override Color Color {
			get {
				return (Color)selection.GetAttribute(StdAttr.Color, 0);
			}
			set {
				selection.SetAttribute(StdAttr.Color, 0, value);
			}
		}

		public override HatchStyle Pattern {
			get {
				return (HatchStyle)selection.GetAttribute(StdAttr.Pattern, 0);
			}
			set {
				selection.SetAttribute(StdAttr.Pattern, 0, value);
			}
		}

		public override Link Link {
			get {
				Link link = base.Link;
				// Each read also writes the group's link into the selection, so members are handed
				// the group's link.
				selection.SetAttribute(StdAttr.Link, 0, link);
				return link;
			}
		}

		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override IUIObject ExternalUIObject {
			get {
				return base.ExternalUIObject;
			}
			set {
				base.ExternalUIObject = value;
				selection.SetUIObject(value);
			}
		}

		/// <summary>
		/// Group attributes have no storage of their own; both reads and writes go to the selection
		/// with the same attribute and count.
		/// </summary>
		internal override object GetStdAttribute(StdAttr attr, int count) {
			return selection.GetAttribute(attr, count);
		}

		internal override void SetStdAttribute(StdAttr attr, int count, object val) {
			selection.SetAttribute(attr, count, val);
		}

		internal override HitFlag HitTestPixel(Point pos) {
			HitFlag hitFlag;
			if (IsVisible) {
				foreach (AnnotationObject member in selection) {
					// Members are tried in selection order and the first flag greater than zero is
					// returned; a hidden group never reports a hit.
					if ((hitFlag = member.HitTestPixel(pos)) > 0) {
						return hitFlag;
					}
				}
				return HitFlag.NoHit;
			}
			return HitFlag.NoHit;
		}

		internal override void Paint(IGraphicsEx gx) {
			object obj = null;
			bool restore = false;
			// With a link object or an owner event, members draw with the group as the current
			// object; the previous object is restored afterwards.
			if (LinkObject != null || OwnerCollection.HasEvent) {
				obj = gx.CurrentObject;
				gx.CurrentObject = this;
				restore = true;
			}
			if (IsVisible) {
				selection.DrawAll(gx);
			}
			if (restore) {
				gx.CurrentObject = obj;
			}
		}

		internal override void PaintDragFrame(IGraphicsEx gx) {
			if (IsVisible) {
				selection.PaintDragFrames(gx);
			}
		}

		internal override bool CanDispatchEvent() {
			return true;
		}

		internal override void MoveBy(int dx, int dy, bool commit, bool refresh) {
			base.MoveBy(dx, dy, commit, refresh);
			// The group rectangle moves first, then the same offset goes to every member with the
			// same commit and refresh flags.
			selection.ApplyOffset(dx, dy, commit, refresh);
		}

		internal override void ResizeBy(int dx, int dy, bool commit, HitFlag flag, bool refresh) {
			// During a drag the base resizes the group rectangle; on commit that step is skipped
			// and the rectangle reached by earlier steps is applied to members by SetBounds.
			if (!commit) {
				base.ResizeBy(dx, dy, commit, flag, refresh);
			}
			SetBounds(ObjectRect, commit);
		}

		internal override void FlipBounds(bool horizontal, int axis) {
			base.FlipBounds(horizontal, axis);
			if (axis == -1) {
				Rectangle r = ObjectRect;
				// Without an axis the group flips about its own middle, passed doubled: Top 10 and
				// Bottom 50 give 60.
				axis = horizontal ? r.Top + r.Bottom : r.Left + r.Right;
			}
			selection.FlipAll(horizontal, axis);
		}

		internal override void RotateBounds(bool clockWise, Point pos) {
			// An empty pivot means the group's centre: a rectangle at (0,0) sized 40 by 20 turns
			// about (20,10).
			if (pos.IsEmpty) {
				Rectangle r = ObjectRect;
				pos.X = (r.Left + r.Right) / 2;
				pos.Y = (r.Top + r.Bottom) / 2;
			}
			base.RotateBounds(clockWise, pos);
			selection.RotateAll(clockWise, pos);
		}

		internal override void SetBounds(Rectangle rc, bool refresh) {
			Size newSize = Size.Empty;
			Point newOrigin = Point.Empty;
			Rectangle bounds = Rectangle.Empty;
			// Position and size are read before base.SetBounds replaces them, since members are
			// scaled from the old rectangle.
			Point oldOrigin = base.Position;
			Size oldSize = base.Size;
			// Members that span no width or height (such as grouped horizontal lines) have no
			// extent to scale; taking it as 1 keeps them on the group's new edge.
			oldSize.Width = Math.Max(oldSize.Width, 1);
			oldSize.Height = Math.Max(oldSize.Height, 1);
			base.SetBounds(rc, refresh);
			newSize.Width = rc.Right - rc.Left;
			newSize.Height = rc.Bottom - rc.Top;
			newOrigin.X = rc.Left;
			newOrigin.Y = rc.Top;
			foreach (AnnotationObject member in selection) {
				bounds = member.Rectangle;
				// Each member keeps its relative place: old offset times new size over old size,
				// plus the new origin. The right and bottom edges are scaled before the left and top
				// change.
				int right = newSize.Width * (bounds.Right - oldOrigin.X) / oldSize.Width + newOrigin.X;
				int bottom = newSize.Height * (bounds.Bottom - oldOrigin.Y) / oldSize.Height + newOrigin.Y;
				bounds.X = newSize.Width * (bounds.Left - oldOrigin.X) / oldSize.Width + newOrigin.X;
				bounds.Width = right - bounds.X;
				bounds.Y = newSize.Height * (bounds.Top - oldOrigin.Y) / oldSize.Height + newOrigin.Y;
				bounds.Height = bottom - bounds.Y;
				member.SetBounds(bounds, refresh);
			}
		}

		internal override void SetOwner(Annotations annotations) {
			// Group, selection and every member get the same owner, so members added later via the
			// selection see it too.
			base.SetOwner(annotations);
			selection.Annotations = annotations;
			foreach (AnnotationObject member in selection) {
				member.SetOwner(annotations);
			}
		}

		public void RecalcBounds() {
			base.ObjectRect = selection.GetBounds();
			RefreshBounds();
		}

		/// <summary>
		/// The member list is written under the key "List"; on load the selection becomes the list
		/// returned by the persister.
		/// </summary>
		protected override void Serialize(bool saving, IPersistBase pers) {
			base.Serialize(saving, pers);
			selection = (SelectionList)pers.Serialize(@"List", selection);
		}
	}
}
