/*
 * Draws an annotation as a straight line from the rectangle's top-left to its bottom-right, with
 * optional arrow caps kept in serializable wrappers and put on the border pen at paint time. Drag
 * feedback, hit testing and handles work on the line's two endpoints rather than the rectangle's
 * corners, and the bounds grow by the caps' sizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using DravoTec.NetIEClient.Internal;
using System.Windows.Forms;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Represents a <see cref="AnnotationObject">AnnotationObject</see> in the form of an arrow.
	/// </summary>
	public sealed class AnnotationArrow : AnnotationObject
	{
		private SerializableArrowCap startCap;
		private SerializableArrowCap endCap;

		/// <summary>
		/// Constructor.
		/// </summary>
		public AnnotationArrow()
		{
			this.startCap = null;
			// A new arrow has no start cap and a filled 5 by 5 end cap, so it points at its end.
			this.endCap = new SerializableArrowCap(new AdjustableArrowCap(5, 5, true));
		}

		/// <summary>
		/// Gets/sets the AdjustableArrowCap for the start of the line.
		/// </summary>
		public AdjustableArrowCap StartCap
		{
			get
			{
				// With no start cap set there is none to return.
				return this.startCap == null ? null : this.startCap.arrowCap;
			}
			set
			{
				// Each assigned cap is wrapped for serialization, and null removes the cap.
				if (value != null)
				{
					this.startCap = new SerializableArrowCap(value);
				}
				else
				{
					this.startCap = null;
				}
			}
		}

		/// <summary>
		/// Gets/sets the AdjustableArrowCap for the end of the line.
		/// </summary>
		public AdjustableArrowCap EndCap
		{
			get
			{
				return this.endCap == null ? null : this.endCap.arrowCap;
			}
			set
			{
				if (value != null)
				{
					this.endCap = new SerializableArrowCap(value);
				}
				else
				{
					this.endCap = null;
				}
			}
		}

		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			// Only caps that are set are assigned to the pen before drawing.
			if (this.startCap != null) 
			{
				this.BorderPen.CustomStartCap = this.startCap.arrowCap;
			}
			
			if (this.endCap != null) 
			{
				this.BorderPen.CustomEndCap = this.endCap.arrowCap;
			}
		
			// With a negative width or height, the line still runs from the first corner toward
			// the dragged one.
			gx.DrawLine(this.BorderPen, r.Left, r.Top, r.Right, r.Bottom);
		}

		internal override void PaintDragFrame(IGraphicsEx graphics)
		{
			// Endpoints go to screen coordinates for the reversible line, and the line is drawn
			// only when clipping to the client area leaves a segment.
			Control control = (Control)this.Container.Window;
			Color backColor = control.BackColor;
			Rectangle client = control.RectangleToScreen(control.ClientRectangle);
			Rectangle r = this.ObjectRect;
			Point start = control.PointToScreen(new Point(r.Left, r.Top));
			Point end = control.PointToScreen(new Point(r.Right, r.Bottom));
			if (AnnotationGeometry.ClipLine(ref start, ref end, ref client))
			{
				ControlPaint.DrawReversibleLine(start, end, backColor);
			}
		}

		internal override HitFlag HitTest(Point point)
		{
			Rectangle handle = Rectangle.Empty;
			// Handles count only on a visible, selected object that allows selection; other points
			// report no hit.
			if (this.IsVisible && this.Selected && (this.AllowFlags & AnnotationFlags.Selected) == AnnotationFlags.Selected)
			{
				Rectangle rectangle = this.ObjectRect;
				handle.Y = rectangle.Top - HandleRadius;
				handle.X = rectangle.Left - HandleRadius;
				handle.Width = 2 * HandleRadius;
				handle.Height = 2 * HandleRadius;
				if (handle.Contains(point))
				{
					// The start handle reports Coord1 and Coord3, and the end handle reports
					// Coord2 and Coord4.
					return (HitFlag.FocusObject | HitFlag.FocusSubobject | HitFlag.Border | HitFlag.Coord1 | HitFlag.Coord3);
				}
				handle.Y = rectangle.Bottom - HandleRadius;
				handle.X = rectangle.Right - HandleRadius;
				handle.Width = 2 * HandleRadius;
				handle.Height = 2 * HandleRadius;
				if (handle.Contains(point))
				{
					return (HitFlag.FocusObject | HitFlag.FocusSubobject | HitFlag.Border | HitFlag.Coord2 | HitFlag.Coord4);
				}
			}
			return HitFlag.NoHit;
		}

		internal override void PaintHandles(IGraphicsEx graphics)
		{
			Rectangle rect = Rectangle.Empty;
			Rectangle rectangle = this.ObjectRect;
			// Each handle is a black square, 2 × HandleRadius wide, centred on a line endpoint.
			rect.Y = rectangle.Top - HandleRadius;
			rect.X = rectangle.Left - HandleRadius;
			rect.Width = 2 * HandleRadius;
			rect.Height = 2 * HandleRadius;
			graphics.FillRectangle(Brushes.Black, rect);
			rect.Y = rectangle.Bottom - HandleRadius;
			rect.X = rectangle.Right - HandleRadius;
			rect.Width = 2 * HandleRadius;
			rect.Height = 2 * HandleRadius;
			graphics.FillRectangle(Brushes.Black, rect);
		}

        internal override Rectangle Bounds
        {
            get
            {
                // Inflate adds to every side: the default 5 by 5 end cap widens and heightens the
                // bounds by 10 each.
                Rectangle bounds = base.Bounds;
                if (this.startCap != null)
                {
                    bounds.Inflate((int)this.startCap.arrowCap.Width, (int)this.startCap.arrowCap.Height);
                }
                if (this.endCap != null)
                {
                    bounds.Inflate((int)this.endCap.arrowCap.Width, (int)this.endCap.arrowCap.Height);
                }
                return bounds;
            }
        }
		protected override void Serialize(bool saving, IPersistBase pers)
		{
			base.Serialize(saving, pers);
			// The same call reads or writes each cap, depending on the direction of the base
			// serializer.
			this.startCap = (SerializableArrowCap)pers.Serialize("StartCap", this.startCap, null, ObjFlags.CreateInstance);
			this.endCap = (SerializableArrowCap)pers.Serialize("EndCap", this.endCap, null, ObjFlags.CreateInstance);
		}
	}
}
