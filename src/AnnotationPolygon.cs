using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// The AnnotationPolygon class.
	/// </summary>
	public sealed class AnnotationPolygon : AnnotationObject
	{
		const int vertexSize = 4;
		const int halfVertexSize = vertexSize / 2;
		int numVertex;
		int activeVertex;
		Point capturedVertex;
		bool newVertex;
		int vertexLength;
		bool closed;
		Point [] vertices;
		Point [] oldVertices;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AnnotationPolygon()
		{
			this.activeVertex = -1;
			this.numVertex = 0;
			this.vertices = null;
			this.vertexLength = 0;
			this.closed = true;
		}

		/// <summary>
		/// Creates a polygon from Vertices.
		/// </summary>
		/// <param name="points">The array of points defining polygon vertices.</param>
		public AnnotationPolygon (Point [] points) : this()
		{
			this.Vertices = points;
		}

		internal override HitFlag HitTest (Point point)
		{
			if (!IsVisible)
				return HitFlag.NoHit;
			if (!Selected)
				return HitFlag.NoHit;
			if (this.newVertex)
				return HitFlag.NoHit;
			if ((AllowFlags & AnnotationFlags.Selected) != AnnotationFlags.Selected)
				return HitFlag.NoHit;

			Rectangle r;
			for (int ii = 0; ii < this.numVertex; ++ii)
			{
				r = new Rectangle (this.vertices [ii].X - halfVertexSize,
					this.vertices [ii].Y - halfVertexSize,
					vertexSize, vertexSize);
				if (r.Contains (point))
				{
					this.activeVertex = ii;
					this.capturedVertex = this.vertices [ii];
					return HitFlag.NotCaptureVertex;
				}
			}
			return HitFlag.NoHit;
		}

		internal override void PaintHandles (Internal.IGraphicsEx gx)
		{
			if (this.newVertex)
				return;
			for (int ii = 0; ii < this.numVertex; ++ii)
			{
				Rectangle r = new Rectangle (this.vertices [ii].X - halfVertexSize,
					this.vertices [ii].Y - halfVertexSize,
					vertexSize, vertexSize);
				gx.FillRectangle (Brushes.Black, r);
			}
		}

		internal override void MoveBy (int dx, int dy, bool commit, bool refresh)
		{
			Rectangle r1 = ObjectRect, r2 = BaseRectangle;
			// xb and yb are how far ObjectRect sits from BaseRectangle; taking them from the step
			// moves the vertices relative to the base position.
			int xb = r1.Left - r2.Left;
			int yb = r1.Top - r2.Top;
			if (this.vertices != null)
			{
				for (int ii = 0; ii < this.numVertex; ++ii)
				{
					this.vertices [ii].X += dx - xb;
					this.vertices [ii].Y += dy - yb;
				}
			}
			base.MoveBy (dx, dy, commit, refresh);
		}

		internal override HitFlag GetHitFlag (int x, int y)
		{
			this.capturedVertex.X = x;
			this.capturedVertex.Y = y;
			// Each click appends a vertex at the pointer. On the first click a second vertex is
			// appended at the same spot, so the rubber-band segment has a start point and a moving
			// end point.
			SetVertex (this.numVertex, x, y);
			if (this.numVertex == 1)	// Starting polygon
				SetVertex (this.numVertex, x, y);
			// The newest vertex is the one that later ResizeBy calls drag.
			this.activeVertex = this.numVertex - 1;
			RecalcBounds();
			return HitFlag.Capture;
		}

		internal override void ResizeBy (int dx, int dy, bool commit,
			HitFlag flag, bool refresh)
		{
			Point [] newVertices;
			// A polygon with no vertices marks itself as being built, which hides handles and
			// turns off hit testing until the drag commits.
			if (this.numVertex == 0)
				this.newVertex = true;
			if (this.activeVertex < 0)
				return;
			// The dragged vertex is reset to the position captured at hit or click time, so each
			// delta counts from that position and does not pile up over repeated calls.
			this.vertices [this.activeVertex] = this.capturedVertex;
			if ((flag & HitFlag.SizeLeft) == HitFlag.SizeLeft)
				this.vertices [this.activeVertex].X += dx;
			if ((flag & HitFlag.SizeUp) == HitFlag.SizeUp)
				this.vertices [this.activeVertex].Y += dy;
			if ((flag & HitFlag.SizeRight) == HitFlag.SizeRight)
				this.vertices [this.activeVertex].X += dx;
			if ((flag & HitFlag.SizeDown) == HitFlag.SizeDown)
				this.vertices [this.activeVertex].Y += dy;
			// Without commit the drag is still in progress, so bounds are not committed
			// yet.
			if (!commit)
				return;
			// The trailing vertex that followed the pointer is dropped and the array is trimmed to
			// the exact count, so afterwards vertexLength equals numVertex.
			if (this.newVertex)
			{
				// delete temp vertex
				this.newVertex = false;
				--this.numVertex;
				this.vertexLength = this.numVertex;
				newVertices = new Point [this.vertexLength];
				Array.Copy (this.vertices, 0, newVertices, 0, this.numVertex);
				this.vertices = newVertices;
			}
			this.RecalcCoord ();
			CommitBounds (refresh);
		}

		internal override void RotateBounds(bool clockWise, Point pos)
		{
			if (pos.IsEmpty)
			{
				Rectangle r = ObjectRect;
				// An empty pos means rotate about the middle of ObjectRect, with the +1 rounding
				// an odd span upward.
				pos.X = (r.Left + r.Right + 1)/2;
				pos.Y = (r.Top + r.Bottom + 1)/2;
			}
			for (int ii = 0 ; ii < this.numVertex; ++ii)
			{
				Point p = this.vertices [ii];
				// This is a quarter-turn about pos; clockWise picks the direction. For example, with
				// center (10,10) and clockWise false, the point (12,10) moves to (10,8).
				this.vertices [ii].X = pos.X + (clockWise ? -(p.Y - pos.Y) : p.Y - pos.Y);
				this.vertices [ii].Y = pos.Y - (clockWise ? -(p.X - pos.X) : p.X - pos.X);
			}
			RecalcBounds();
		}

		internal override void FlipBounds (bool horizontal, int axis)
		{
			base.FlipBounds (horizontal, axis);
			// center holds twice the mirror line, as axis does when a group passes it; with no
			// line given the polygon is mirrored about the middle of its own rectangle.
			Point center = Point.Empty;
			if (axis >= 0)
				center.X = center.Y = axis;
			else
			{
				Rectangle r = ObjectRect;
				center.X = r.Left + r.Right;
				center.Y = r.Top + r.Bottom;
			}
			for (int ii = 0; ii < this.numVertex; ++ii)
			{
				// When horizontal is false, X is mirrored; when it is true, Y is mirrored.
				if (!horizontal)
					this.vertices [ii].X = center.X - this.vertices [ii].X;
				else
					this.vertices [ii].Y = center.Y - this.vertices [ii].Y;
			}
		}

		/// <summary>
		/// Paints the polygon.
		/// </summary>
		protected override void IntPaint (Internal.IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			if (this.numVertex <= 1)
				return;
			if (this.newVertex)
			{
				// While a vertex is being placed, only the last segment is drawn, from the
				// previous vertex to the one under the pointer.
				gx.DrawLine (BorderPen, this.vertices [this.activeVertex - 1].X,
					this.vertices [this.activeVertex - 1].Y,
					this.vertices [this.activeVertex].X,
					this.vertices [this.activeVertex].Y
					);
				return;
			}
			// Fill and closing edge need at least three vertices; otherwise the points are drawn
			// as an open polyline.
			if (this.closed && this.numVertex > 2)
			{
				gx.FillPolygon (FillBrush, this.vertices);
				gx.DrawPolygon (BorderPen, this.vertices);
				return;
			}
			int ii = 0;
			while (ii < this.numVertex - 1)
			{
				gx.DrawLine (BorderPen, this.vertices [ii].X, this.vertices [ii].Y,
					this.vertices [ii + 1].X, this.vertices [ii + 1].Y
					);
				++ii;
			}
		}

		internal override void PaintDragFrame (Internal.IGraphicsEx g)
		{
			Point p1, p2;
			// Edges are drawn with reversible lines in screen coordinates, so drawing the same
			// frame twice erases it. Each edge is clipped to the window's screen rectangle first.
			int last = this.numVertex - 1;
			Control window = (Control) this.Container.Window;
			Rectangle r = window.RectangleToScreen (window.ClientRectangle);
			Color backColor = window.BackColor;
			int ii = 0;
			while (ii < last)
			{
				p1 = window.PointToScreen (this.vertices [ii]);
				p2 = window.PointToScreen (this.vertices [ii + 1]);
				if (AnnotationGeometry.ClipLine (ref p1, ref p2, ref r))
					ControlPaint.DrawReversibleLine (p1, p2, backColor);
				++ii;
			}
			// The closing edge is left out while a vertex is being added, which matches IntPaint.
			if (this.closed && this.numVertex > 2 && !this.newVertex)
			{
				p1 = window.PointToScreen (this.vertices [last]);
				p2 = window.PointToScreen (this.vertices [0]);
				if (AnnotationGeometry.ClipLine (ref p1, ref p2, ref r))
					ControlPaint.DrawReversibleLine (p1, p2, backColor);
			}
		}

		internal override bool ApplyZoom (System.Drawing.Point newSize, System.Drawing.Point oldSize)
		{
			Rectangle r = ObjectRect;
			bool frameChanged = base.ApplyZoom (newSize, oldSize);
			if (this.vertices == null)
				return frameChanged;
			if (frameChanged)
			{
				// A copy of the vertices is kept before scaling so RestoreBounds can put them
				// back.
				this.oldVertices = new Point[this.vertices.Length];
				this.vertices.CopyTo(this.oldVertices, 0);
				for (int ii = 0; ii < this.numVertex; ++ii)
				{
					// The multiply comes before the divide to keep precision in integer math. For
					// example, X=50 with a ratio of 3/2 gives 75.
					this.vertices[ii].X *= newSize.X;
					this.vertices[ii].X /= oldSize.X;
					this.vertices[ii].Y *= newSize.Y;
					this.vertices[ii].Y /= oldSize.Y;
				}
			}
			else if (this.AttachedMode != default(AttachMode))
			{
				for (int ii = 0; ii < this.numVertex; ++ii)
				{
					// If the frame did not change but the annotation is attached, the vertices
					// follow the shift of ObjectRect by the same offset.
					this.vertices[ii].X = this.vertices[ii].X - r.X + ObjectRect.X;
					this.vertices[ii].Y = this.vertices[ii].Y - r.Y + ObjectRect.Y;
				}
			}
			return frameChanged;
		}

		internal override void RestoreBounds()
		{
			if (this.oldVertices != null)
			{
				base.RestoreBounds ();
				this.vertices = this.oldVertices;
			}
			else
			{
				// Restore as Normal
				Rectangle r1 = SavedRectangle, r2 = DisplayBounds;
				// Without a saved copy, the shape is moved back by the offset between
				// SavedRectangle and DisplayBounds.
				this.MoveBy (r1.X - r2.X, r1.Y - r2.Y, true, false);
			}
			oldVertices = null;
		}

		internal void SetVertex (int vertexNum, int pX, int pY)
		{
			if (vertexNum >= numVertex)
				this.numVertex = vertexNum + 1;
			if (this.numVertex > this.vertexLength)
			{
				int oldLength = this.vertexLength;
				// Capacity grows in whole blocks of vertexSize: 5 vertices round up to 8, 9 round
				// up to 12, so adding points one at a time reallocates only every fourth point.
				this.vertexLength = (this.numVertex + vertexSize - 1) / vertexSize * vertexSize;
				if (this.vertices == null)
					this.vertices = new Point [this.vertexLength];
				else
				{
					Point [] newVertices = new Point [this.vertexLength];
					// Only the oldLength filled slots are copied; the extra slots stay at (0,0)
					// until SetVertex writes them.
					Array.Copy (this.vertices, 0, newVertices, 0, oldLength);
					this.vertices = newVertices;
				}
			}
			if (this.vertices != null)
			{
				this.vertices [vertexNum].X = pX;
				this.vertices [vertexNum].Y = pY;
			}
		}

		void RecalcCoord()
		{
			int xMin;
			int xMax;
			int yMin;
			int yMax;
			// With no vertex there are no bounds to take, and the rectangle is left as it is.
			if (this.numVertex == 0)
				return;
			xMin = xMax = this.vertices [0].X;
			yMin = yMax = this.vertices [0].Y;
			for (int ii = 1; ii < this.numVertex; ++ii)
			{
				xMin = Math.Min (xMin, this.vertices [ii].X);
				xMax = Math.Max (xMax, this.vertices [ii].X);
				yMin = Math.Min (yMin, this.vertices [ii].Y);
				yMax = Math.Max (yMax, this.vertices [ii].Y);
			}

			ObjectRect = Rectangle.FromLTRB (xMin, yMin, xMax, yMax);
		}

		/// <summary>
		/// Number of vertices where polygon defined.
		/// </summary>
		public int NumVertex
		{
			get
			{
				return this.numVertex;
			}
		}

		/// <summary>
		/// Array of vertices.
		/// </summary>
		public ICollection Vertices
		{
			get
			{
 				return this.vertices;
			}
			set
			{
				// The incoming collection must hold Point items for CopyTo to work. The array is
				// sized exactly, so capacity equals the count.
				this.vertices = new Point [value.Count];
				value.CopyTo(this.vertices, 0);
				this.vertexLength = this.numVertex = this.vertices.Length;
				RecalcBounds ();
			}
		}

		/// <summary>
		/// Call this method to optimize internal calculations
		/// after movement of multiple vertices.
		/// </summary>
		public void RecalcBounds()
		{
			this.RecalcCoord ();
			RefreshBounds ();
		}

		/// <summary>
		/// Sets or gets if a polygon is closed or open.
		/// </summary>
		public bool Closed
		{
			get
			{
				return this.closed;
			}
			set
			{
				this.closed = value;
			}
		}


		/// <summary>
		/// Serialization method.
		/// </summary>
		/// <param name="saving">
		/// True if serializing class contents,
		/// false if loading class contents.
		/// </param>
		/// <param name="pers">
		/// The core object used to perform actual serialization operations.
		/// </param>
		protected override void Serialize (bool saving, IPersistBase pers)
		{
			pers.Serialize ("Closed", ref this.closed, true);
			// On load, an empty array is passed in so pers has a typed array to fill; afterwards
			// the counts are taken from its length.
			if (!saving)
				this.vertices = new Point [0];
			this.vertices = (Point []) pers.Serialize ("Vertices", this.vertices, null, ObjFlags.RawData);
			if (!saving)
				this.vertexLength = this.numVertex = this.vertices.Length;
			base.Serialize (saving, pers);
		}
	}
}
