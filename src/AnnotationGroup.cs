using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation {
	/// <summary>
	/// Holds a stream so each reader gets it positioned at its start.
	/// </summary>
	[Serializable]
	internal class StreamRewinder {
		internal Stream stream;
		public StreamRewinder(Stream A_0) {
			this.stream = A_0;
		}
		public Stream RewindAndGet() {
			// A null stream is handed back as null without seeking.
			if (stream != null) {
				stream.Seek(0L, SeekOrigin.Begin);
			}
			return stream;
		}
	}

	/// <summary>
	/// Bundles annotations so moves, resizes, flips, rotations, hit tests, painting and styling
	/// apply to every member.
	/// </summary>
	public sealed class AnnotationGroup : AnnotationObject {
		internal SelectionList selection;

		public AnnotationGroup() {
			selection = new SelectionList(null);
		}

		/// <summary>
		/// Bounds are recomputed once after all members are added, not per member.
		/// </summary>
		public AnnotationGroup(AnnotationObject[] annotationObjects) : this() {
			for (int i = 0; i < annotationObjects.Length; i++) {
				selection.Add(annotationObjects[i]);
			}
			RecalcBounds();
		}

		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r) {
		}

		/// <summary>
		/// Every member is dragged even after one reports a change; the result is true if any
		/// changed.
		/// </summary>
		internal override bool ApplyDrag(Point A_0, Point A_1) {
			bool aa = base.ApplyDrag(A_0, A_1);
			foreach (AnnotationObject ab in selection) {
				aa |= ab.ApplyDrag(A_0, A_1);
			}
			return aa;
		}

		internal override void RestoreBounds() {
			base.RestoreBounds();
			foreach (AnnotationObject aa in selection) {
				aa.RestoreBounds();
			}
		}

		/// <summary>
		/// Grows the group's rectangle to cover the new member without shrinking it, e.g. group
		/// (0,0,10,10) plus member (5,5,10,10) gives (0,0,15,15).
		/// </summary>
		internal void AddAndExpandBounds(AnnotationObject A_0) {
			selection.Add(A_0);
			Rectangle aa = A_0.Bounds;
			Rectangle ab = ObjectRect;
			// A left or top edge that moves out takes the extent with it, so the right and bottom
			// edges stay where they were.
			if (aa.X < ab.X) {
				ab.Width += ab.X - aa.Left;
				ab.X = aa.Left;
			}
			if (aa.Y < ab.Y) {
				ab.Height += ab.Y - aa.Top;
				ab.Y = aa.Top;
			}
			if (aa.Right > ab.Right) {
				ab.Width = aa.Right - ab.Left;
			}
			if (aa.Bottom > ab.Bottom) {
				ab.Height = aa.Bottom - ab.Top;
			}
			Rectangle ac = ab;
			ObjectRect = ac;
			BaseRectangle = ac;
			DisplayBounds = ac;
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

		/// <summary>
		/// Reading the link also pushes it down to every member.
		/// </summary>
		public override Link Link {
			get {
				Link aa = base.Link;
				selection.SetAttribute(StdAttr.Link, 0, aa);
				return aa;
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

		internal override object GetStdAttribute(StdAttr A_0, int A_1) {
			return selection.GetAttribute(A_0, A_1);
		}

		internal override void SetStdAttribute(StdAttr A_0, int A_1, object A_2) {
			selection.SetAttribute(A_0, A_1, A_2);
		}

		internal override HitFlag HitTestPixel(Point A_0) {
			HitFlag aa;
			if (IsVisible) {
				foreach (AnnotationObject ab in selection) {
					// The first member that reports a hit wins, so member order decides overlaps.
					if ((aa = ab.HitTestPixel(A_0)) > 0) {
						return aa;
					}
				}
				return HitFlag.NoHit;
			}
			return HitFlag.NoHit;
		}

		internal override void Paint(IGraphicsEx A_0) {
			object aa = null;
			bool ab = false;
			// The current object is swapped only when a link or event needs it, and restored after
			// drawing.
			if (LinkObject != null || OwnerCollection.HasEvent) {
				aa = A_0.CurrentObject;
				A_0.CurrentObject = this;
				ab = true;
			}
			if (IsVisible) {
				selection.DrawAll(A_0);
			}
			if (ab) {
				A_0.CurrentObject = aa;
			}
		}

		internal override void PaintDragFrame(IGraphicsEx A_0) {
			if (IsVisible) {
				selection.PaintAll(A_0);
			}
		}

		internal override bool CanDispatchEvent() {
			return true;
		}

		internal override void MoveBy(int A_0, int A_1, bool A_2, bool A_3) {
			base.MoveBy(A_0, A_1, A_2, A_3);
			selection.ApplyOffset(A_0, A_1, A_2, A_3);
		}

		internal override void ResizeBy(int A_0, int A_1, bool A_2, HitFlag A_3, bool A_4) {
			if (!A_2) {
				base.ResizeBy(A_0, A_1, A_2, A_3, A_4);
			}
			// Members are rescaled from the group's old geometry to its new rectangle.
			SetBounds(ObjectRect, A_2);
		}

		internal override void FlipBounds(bool A_0, int A_1) {
			base.FlipBounds(A_0, A_1);
			if (A_1 == -1) {
				Rectangle aa = ObjectRect;
				// With no axis given, the sum of the two edges is used, e.g. Left 10 and Right 30
				// give 40.
				int ab = A_0 ? aa.Top + aa.Bottom : aa.Left + aa.Right;
				A_1 = ab;
			}
			selection.SetFlag(A_0, A_1);
		}

		internal override void RotateBounds(bool A_0, Point A_1) {
			// An empty point means rotate about the group's centre, using integer division.
			if (A_1.IsEmpty) {
				Rectangle aa = ObjectRect;
				A_1.X = (aa.Left + aa.Right) / 2;
				A_1.Y = (aa.Top + aa.Bottom) / 2;
			}
			base.RotateBounds(A_0, A_1);
			selection.SetSelectedAt(A_0, A_1);
		}

		internal override void SetBounds(Rectangle A_0, bool A_1) {
			Size aa = Size.Empty;
			Point ab = Point.Empty;
			Rectangle ac = Rectangle.Empty;
			// The old position and size must be captured before the base call replaces them.
			Point aoo = base.Position;
			Size as1 = base.Size;
			// Members that span no width or height (such as grouped horizontal lines) have no
			// extent to scale; taking it as 1 keeps them on the group's new edge.
			as1.Width = Math.Max(as1.Width, 1);
			as1.Height = Math.Max(as1.Height, 1);
			base.SetBounds(A_0, A_1);
			aa.Width = A_0.Right - A_0.Left;
			aa.Height = A_0.Bottom - A_0.Top;
			ab.X = A_0.Left;
			ab.Y = A_0.Top;
			foreach (AnnotationObject af in selection) {
				ac = af.Rectangle;
				// Each member keeps its relative place: old offset times new size over old size,
				// plus the new origin. The right and bottom edges are scaled before the left and top
				// change.
				int right = aa.Width * (ac.Right - aoo.X) / as1.Width + ab.X;
				int bottom = aa.Height * (ac.Bottom - aoo.Y) / as1.Height + ab.Y;
				ac.X = aa.Width * (ac.Left - aoo.X) / as1.Width + ab.X;
				ac.Width = right - ac.X;
				ac.Y = aa.Height * (ac.Top - aoo.Y) / as1.Height + ab.Y;
				ac.Height = bottom - ac.Y;
				af.SetBounds(ac, A_1);
			}
		}

		internal override void SetOwner(Annotations A_0) {
			base.SetOwner(A_0);
			selection.Annotations = A_0;
			foreach (AnnotationObject aa in selection) {
				aa.SetOwner(A_0);
			}
		}

		public void RecalcBounds() {
			base.ObjectRect = selection.GetBounds();
			RefreshBounds();
		}

		protected override void Serialize(bool saving, IPersistBase pers) {
			base.Serialize(saving, pers);
			selection = (SelectionList)pers.Serialize(@"List", selection);
		}
	}
}
