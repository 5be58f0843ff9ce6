using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
    /// <summary>
    /// Annotation balloon defines a speech bubble like area for creating annotation
    /// objects and balloons with predefined tail location. Annotation balloon allows
    /// you to specify arrowheads via its end points.
    /// </summary>
    public sealed class AnnotationBalloon : AnnotationText
    {
        private int m_cornerRadius;
        private int m_shadow;
        private int m_tailFactor;
        private int cache_CornerRadius;
        private int cache_Shadow;
        private SerializableArrowCap m_arrowCap;
        private Rectangle m_arrowPt;
        private Rectangle cache_ArrowPt;
        private BalloonTailCorner m_tailCorner;
        private bool m_useArrow;

        /// <summary>
        /// Creates a new balloon annotation object that contains default settings.
        /// </summary>
        public AnnotationBalloon ()
        {
            m_tailFactor = 12;
            m_cornerRadius = 5;
            m_shadow = 3;
            m_arrowPt.X = m_arrowPt.Y = 0;
            m_tailCorner = BalloonTailCorner.TopLeft;
            m_arrowCap = new SerializableArrowCap (new AdjustableArrowCap (5, 5, true));
            AdjustTail ();
            m_useArrow = false;
        }


        /// <summary>
        ///     Gets or sets the tail size of balloon. 
        /// </summary>
        /// <remarks>
        /// 	<para>
        ///     The tail size of balloon, Tail size of 2 results in large tail. Tail size of
        ///     10 results in very small tail. The default value of the TailFactor
        ///     property is 12.
        /// </para>
        /// </remarks>
        /// <seealso cref="UseArrow"/>
        public int TailFactor 
        {
            get 
            {
                return m_tailFactor;
            }
            set 
            {
                m_tailFactor = value;
            }
        }

        /// <summary>
        ///     Gets or sets the corner radius used to define the balloon's rectangle. 
        /// </summary>
        /// <remarks>
        /// 	<para>
        ///     The corner radius used to define the balloon's rectangle around the text.
        ///     A value of 0 generates a rectangle. The default value of the CornerRadius
        ///     property is 5.
        /// </para>
        /// </remarks>
        /// <seealso cref="UseArrow"/>
        public int CornerRadius 
        {
            get 
            {
                return m_cornerRadius;
            }
            set 
            {
                m_cornerRadius = value;
            }
        }


        /// <summary>
        ///     Gets or sets the distance from the object that the shadow appears.
        /// </summary>
        /// <remarks>
        /// 	<para>
        ///     The distance from the object that the shadow appears.
        ///     Use 0 to disable the shadow. The default value of the Shadow property is 3.
        /// </para>
        /// </remarks>
        public int Shadow 
        {
            get 
            {
                return m_shadow;
            }
            set 
            {
                m_shadow = value;
            }
        }

        /// <summary>
        ///     Gets or sets end point x-coordinate of the balloon object expressed in pixel at the current zoom factor.
        /// </summary>
        public int ArrowX 
        {
            get 
            {
                return m_arrowPt.X;
            }
            set 
            {
                m_arrowPt.X = value;
            }
        }

        /// <summary>
        ///     Gets or sets end point y-coordinate of the balloon object expressed in pixel at the current zoom factor.
        /// </summary>
        public int ArrowY 
        {
            get 
            {
                return m_arrowPt.Y;
            }
            set 
            {
                m_arrowPt.Y = value;
            }
        }

        /// <summary>
        ///     Gets or sets the position of the balloon tail relative to a rectangular
        ///     balloon:
        /// </summary>
        public BalloonTailCorner TailCorner 
        {
            get 
            {
                return m_tailCorner;
            }
            set 
            {
                m_tailCorner = value;
            }
        }

        /// <summary>
        ///     Gets or sets custom line cap of balloon's presentation.
        /// </summary>
        public AdjustableArrowCap ArrowCap 
        {
            get 
            {
                return m_arrowCap.arrowCap;
            }
            set 
            {
                m_arrowCap = new SerializableArrowCap (value);
            }
        }

        /// <summary>
        ///     Gets or sets value determining whether balloon's arrow is visible or not.
        /// </summary>
        public bool UseArrow 
        {
            get 
            {
                return this.m_useArrow;
            }
            set 
            {
                this.m_useArrow = value;
            }
        }
        /// <summary>
        ///     Returns the text's rectangle.
        /// </summary>
        protected override Rectangle TextRect 
        {
            get 
            {
                Rectangle r = ObjectRect;
                AnnotationGeometry.InflateBySign (ref r, - BorderLine.Width, - BorderLine.Width);
                AnnotationGeometry.InflateBySign (ref r, - m_shadow, - m_shadow);
                r = NormalizeRectangle (r);
                if (!m_useArrow) 
                {
                    // Integer division: with a height of 60 and a tail factor of 12, dy is 5. The
                    // text is kept out of the tail strip in the same way GetArrow shapes the body.
                    int dx = (r.Width / m_tailFactor);
                    int dy = (r.Height / m_tailFactor);
                    r.Width -= dx;
                    r.Height -= dy;
                    switch (m_tailCorner) 
                    {
                        case BalloonTailCorner.TopRight:
                            r.Y += dy;
                            break;
                        case BalloonTailCorner.TopLeft:
                            r.X += dx;
                            r.Y += dy;
                            break;
                        case BalloonTailCorner.BottomLeft:
                            r.X += dx;
                            break;
                    }
                }
                // The text is kept inside the rounded corners by the radius less one pixel.
                AnnotationGeometry.InflateBySign (ref r, - (m_cornerRadius - 1), - (m_cornerRadius - 1));
                return r;
            }
        }

        /// <summary>
        ///     Commits any visual changes which must occur as a result of drag operation
        ///     at the end of that operation.
        /// </summary>
        /// <param name="reAttach">Specifies that the attach values are solved again
        /// from the new bounds.</param>
        protected override void CommitBounds (bool reAttach) 
        {
            base.CommitBounds (reAttach);
            AdjustTail ();
        }


        private void AdjustTail () 
        {
            int dx;
            int dy;
            if (!m_useArrow) 
            {
                return;
            }
            switch (m_tailCorner) 
            {
                case BalloonTailCorner.TopLeft:
                    // m_arrowPt holds the arrow's far end in X and Y, and the vector to the
                    // balloon's anchor point in Width and Height. The anchor point is set in by
                    // the corner radius, and the sign follows the direction of ObjectRect, so the
                    // anchor stays inside a flipped rectangle.
                    dx = m_cornerRadius * (ObjectRect.Width < 0 ? -1 : 1);
                    dy = m_cornerRadius * (ObjectRect.Height < 0 ? -1 : 1);
                    m_arrowPt.Width = ObjectRect.Right - m_arrowPt.X - dx;
                    m_arrowPt.Height = ObjectRect.Y - m_arrowPt.Y + dy;
                    break;
                case BalloonTailCorner.TopRight:
                    dx = m_cornerRadius * (ObjectRect.Width < 0 ? -1 : 1);
                    dy = m_cornerRadius * (ObjectRect.Height < 0 ? -1 : 1);
                    m_arrowPt.Width = ObjectRect.X - m_arrowPt.X + dx;
                    m_arrowPt.Height = ObjectRect.Y - m_arrowPt.Y + dy;
                    break;
                case BalloonTailCorner.BottomRight:
                    dx = m_cornerRadius * (ObjectRect.Width < 0 ? -1 : 1);
                    dy = m_cornerRadius * (ObjectRect.Height < 0 ? -1 : 1);
                    m_arrowPt.Width = ObjectRect.X - m_arrowPt.X + dx;
                    m_arrowPt.Height = ObjectRect.Bottom - m_arrowPt.Y - dy;
                    break;
                case BalloonTailCorner.BottomLeft:
                default:
                    dx = m_cornerRadius * (ObjectRect.Width < 0 ? -1 : 1);
                    dy = m_cornerRadius * (ObjectRect.Height < 0 ? -1 : 1);
                    m_arrowPt.Width = ObjectRect.Right - m_arrowPt.X - dx;
                    m_arrowPt.Height = ObjectRect.Bottom - m_arrowPt.Y - dy;
                    break;
            }
        }
		
        /// <summary>
        ///     Paints this annotation object and hit tests it. 
        /// </summary>
        /// <param name="gx">Graphics context.</param>
        /// <param name="hitTest">true if called from HitTest method.</param>
        /// <param name="r">Bounding rectangle of this object rotated in such a way that drawing fits the surface.</param>
        protected override void IntPaint (IGraphicsEx gx, bool hitTest, Rectangle r) 
        {
            if (m_useArrow) 
            {
                if (m_arrowCap != null) 
                {
                    BorderPen.CustomEndCap = m_arrowCap.arrowCap;
                }
                // The line is drawn from the anchor point (Right, Bottom) to the arrow point
                // (Left, Top), so the end cap lands at the arrow point.
                gx.DrawLine (BorderPen, m_arrowPt.Right, m_arrowPt.Bottom, m_arrowPt.Left, m_arrowPt.Top);
                // The cap is taken off BorderPen again, so the balloon outline drawn next with the
                // same pen has no arrowhead.
                BorderPen.EndCap = LineCap.NoAnchor;
            }
            // The shadow offset is taken out of the bounds first, so the balloon and its shadow
            // both fit inside r.
            AnnotationGeometry.InflateBySign (ref r, - m_shadow, - m_shadow);
            r = NormalizeRectangle (r);
            // DropShadow.
            if (!hitTest && (m_shadow > 0) && FillColor != Color.Transparent) 
            {
				Color darkerColor = Color.FromArgb(128, Color.Black.R, Color.Black.G, Color.Black.B);
				Brush brush = new SolidBrush(darkerColor);
                Paint (gx, brush, null, 
                      new Rectangle (r.X + m_shadow, r.Y + m_shadow, r.Width, r.Height), 
                      m_cornerRadius, m_cornerRadius);
				brush.Dispose();
            }
            Paint (gx, FillBrush, BorderPen, r, m_cornerRadius, m_cornerRadius);
            if (!hitTest && content != null) 
            {
                DrawContent (gx);
            }
		}

        protected override void SizeToFit (Graphics g) 
        {
            base.SizeToFit (g);
            Rectangle r = ObjectRect;
            // This grows the rectangle by the corner radius and the shadow, which TextRect takes
            // off, so the text still fits after the deflation.
            AnnotationGeometry.InflateBySign (ref r, m_cornerRadius, m_cornerRadius);
            AnnotationGeometry.InflateBySign (ref r, m_shadow, m_shadow);
            if (!m_useArrow) 
            {
                // This undoes the 1/tailFactor cut made in TextRect. For example, a width of 110
                // with a tail factor of 12 gives ceil(110*12/11) = 120, and 120 - 120/12 = 110. A
                // tail factor of 1 divides by zero, which gives an infinite value before the cast.
                r.Width = (int) Math.Ceiling (r.Width * ((double) m_tailFactor / (m_tailFactor - 1)));
                r.Height = (int) Math.Ceiling (r.Height * ((double) m_tailFactor / (m_tailFactor - 1)));
            }
            ObjectRect = r;
            CommitBounds (false);
        }

        internal override void Invalidate () 
        {
            base.Invalidate ();
            if (m_useArrow && Container != null) 
            {
                Container.Invalidate (m_arrowPt);
            }
        }

        internal override bool ApplyZoom(Point newSize, Point oldSize) 
        {
            // These values are cached on every call, even when no zoom scaling follows, so that
            // RestoreBounds can always roll back to the state before the zoom.
            cache_CornerRadius = m_cornerRadius;
            cache_Shadow = m_shadow;
            cache_ArrowPt = m_arrowPt;
            if (newSize.Y != oldSize.Y) 
            {
                // Integer scaling, where the multiply comes before the divide to keep precision.
                // For example, a radius of 5 with a new size of 100 and an old size of 200 gives 2.
                // oldSize.Y (and oldSize.X whenever the Y values differ) must not be zero. X
                // scaling is applied only when the Y values differ.
                m_cornerRadius = m_cornerRadius * newSize.Y / oldSize.Y;
                m_shadow = m_shadow * newSize.Y / oldSize.Y;
                m_arrowPt.X = m_arrowPt.Left * newSize.X / oldSize.X;
                m_arrowPt.Y = m_arrowPt.Top * newSize.Y / oldSize.Y;
                m_arrowPt.Width = m_arrowPt.Width * newSize.X / oldSize.X;
                m_arrowPt.Height = m_arrowPt.Height * newSize.Y / oldSize.Y;
			}
            return base.ApplyZoom (newSize, oldSize);
        }

        internal override void RestoreBounds()
        {
            m_cornerRadius = cache_CornerRadius;
            m_shadow = cache_Shadow;
            m_arrowPt= cache_ArrowPt;
            base.RestoreBounds();
        }

        internal override void MoveBy(int dx, int dy, bool commit, bool refresh) 
        {
            base.MoveBy(dx, dy, commit, refresh);
            // The tail is recomputed only while the move is not committed. Otherwise the stored
            // vector stays valid.
            if (!commit) 
            {
                AdjustTail ();
            }
        }

        internal override void ResizeBy(int dx, int dy, bool commit, HitFlag flag, bool refresh) 
        {
            base.ResizeBy (dx, dy, commit, flag, refresh);
            // During an active resize the arrow vector is kept in step. On commit, the tail corner
            // is chosen again from the sign of the rectangle, so the tail follows the corner the
            // user dragged through.
            if (!commit) 
            {
                AdjustTail ();
                return;
            }
            if (m_useArrow) 
            {
                return;
            }
            if (ObjectRect.Height < 0) 
            {
                if (ObjectRect.Width < 0) 
                {
                    m_tailCorner = BalloonTailCorner.BottomRight;
                    return;
                }
                m_tailCorner = BalloonTailCorner.BottomLeft;
                return;
            }
            if (ObjectRect.Width < 0) 
            {
                m_tailCorner = BalloonTailCorner.TopRight;
                return;
            }
            m_tailCorner = BalloonTailCorner.TopLeft;
        }

        internal override void RotateBounds(bool clockwise, Point center) 
        {
            base.RotateBounds (clockwise, center);
            if (clockwise) 
            {
                // A quarter turn clockwise moves the tail to the next corner in clockwise order,
                // and the result wraps within 0–3.
                m_tailCorner = (BalloonTailCorner) (((int) m_tailCorner + 1) % 4);
            } 
            else 
            {
                // 4 is added before subtracting 1 so that the modulo never sees a negative number.
                m_tailCorner = (BalloonTailCorner) (((int) m_tailCorner + 4 - 1) % 4);
            }
        }
        internal override void FlipBounds(bool horizontal, int axis) 
        {
            base.FlipBounds (horizontal, axis);
			
            // In this code "horizontal" swaps top and bottom, while the other direction swaps left
            // and right.
            switch (m_tailCorner) 
            {
                case BalloonTailCorner.TopLeft :
                    m_tailCorner = horizontal ? BalloonTailCorner.BottomLeft : BalloonTailCorner.TopRight;
                    break;
                case BalloonTailCorner.TopRight :
                    m_tailCorner = horizontal ? BalloonTailCorner.BottomRight : BalloonTailCorner.TopLeft;
                    break;
                case BalloonTailCorner.BottomRight :
                    m_tailCorner = horizontal ? BalloonTailCorner.TopRight : BalloonTailCorner.BottomLeft;
                    break;
                case BalloonTailCorner.BottomLeft :
                    m_tailCorner = horizontal ? BalloonTailCorner.TopLeft : BalloonTailCorner.BottomRight;
                    break;
            }
            AdjustTail ();

        }

        internal override void SetBounds(Rectangle rc, bool refresh) 
        {
            base.SetBounds(rc, refresh);
            // A refresh commits the bounds, which adjusts the tail already.
            if (!refresh) 
            {
                AdjustTail();
            }
        }
		internal override Rectangle Bounds 
		{
			get
			{
                Rectangle r = base.Bounds;
                if (this.m_useArrow) 
                {
                    // The arrow line is normalized because its vector can be negative. The cap
                    // size is then added so that invalidation takes in the arrowhead.
                    r = Rectangle.Union (r, this.NormalizeRectangle(this.m_arrowPt));
                    if (this.m_arrowCap != null) 
                    {
                        r.Inflate ((int) m_arrowCap.arrowCap.Width, (int) m_arrowCap.arrowCap.Height);
                    }
                }
				return r;
			}
		}
        private void Paint (IGraphicsEx gx, Brush brush, Pen pen, Rectangle r, int rx, int ry) 
        {
            GraphicsPath gp;
            Point [] pts;
            int i;
            int nCornerCount;
            int nStart;
            int nArcCount;
            gp = new GraphicsPath();
            gp.StartFigure ();
            if (!this.m_useArrow) 
            {
                // GetArrow shrinks r by one tail-factor step toward the tail, so the arcs below
                // fit the smaller body while the tail tip stays on the corner of the full
                // rectangle.
                pts = GetArrow (ref r);
                i = 1;
                while (i < pts.Length) 
                {
                    gp.AddLine (pts [i - 1], pts [i]);
                    i ++;
                }
            }
            // Arc i sits at the corner numbered i in BalloonTailCorner order: 0 top-left, 1
            // top-right, 2 bottom-right, 3 bottom-left. The cast of m_tailCorner to int in nStart
            // and the modulo-4 rotation in RotateBounds both depend on this order.
            AnnotationBalloon.BalloonArc[] aBalloonCurves = new AnnotationBalloon.BalloonArc[4] {
				new AnnotationBalloon.BalloonArc(r.Left, r.Top, rx * 2, ry * 2, 180, 90), 
				new AnnotationBalloon.BalloonArc(r.Right - 2 * rx, r.Top, rx * 2, ry * 2, 270, 90), 
				new AnnotationBalloon.BalloonArc(r.Right - rx * 2, r.Bottom - ry * 2, rx * 2, ry * 2, 0, 90), 
				new AnnotationBalloon.BalloonArc(r.Left, r.Bottom - ry * 2, rx * 2, ry * 2, 90, 90)}; 
            nArcCount = this.m_useArrow ? 4 : 3;
            // Starting at the tail corner and stepping one place before each arc leaves out the
            // tail corner's arc. The three arcs then run clockwise from the corner after the tail
            // and end at the corner before it, so the path joins the tail lines at both ends. With
            // the arrow shown, all four arcs are drawn, starting at the top-right.
            nStart = this.m_useArrow ? 0 : (int) m_tailCorner;
            nCornerCount = 0;
            while (nCornerCount < nArcCount) 
            {
                nStart = (nStart + 1) % 4;
                aBalloonCurves [nStart].AppendToPath (gp);
                nCornerCount ++;
            }
            gp.CloseFigure ();
			if(brush!=null)
				gx.FillPath(brush,gp);
			if (pen != null) 
				gx.DrawPath (pen, gp);
            gp.Dispose ();
        }
        private Point [] GetArrow (ref Rectangle r) 
        {
            int dx;
            int dy;
            int dpy;
            int dpx;
            // The sign follows the rectangle's direction so that the tail's base points move into
            // the body even when the width or height is negative.
            dpx = m_cornerRadius * (r.Width < 0 ? -1 : 1);
            dpy = m_cornerRadius * (r.Height < 0 ? -1 : 1);
            // With r 120 wide and a tail factor of 12, dx is 10, so the body gives up 10 pixels on
            // the tail side. A tail factor of 0 throws DivideByZeroException, and a tail factor of
            // 1 shrinks the body to nothing.
            dx = (r.Right - r.Left)/m_tailFactor;
            dy = (r.Bottom - r.Top)/m_tailFactor;
            // The points run base, tip, base: pts[1] is the outer corner, and pts[0] and pts[2]
            // are ordered so the lines run clockwise into the first arc.
            Point [] pts = new Point [3];
            switch (m_tailCorner) 
            {
                case BalloonTailCorner.TopRight:
                    pts [1].X = r.Right;
                    pts [1].Y = r.Top;
                    r.Width = r.Width - dx;
                    r.Y = r.Y + dy;
                    r.Height = r.Height - dy;
                    pts [2].X = r.Right;
                    pts [2].Y = r.Top + dpy;
                    pts [0].X = r.Right - dpx;
                    pts [0].Y = r.Top;
                    break;
                case BalloonTailCorner.BottomLeft:
                    pts [1].X = r.Left;
                    pts [1].Y = r.Bottom;
                    r.X = r.X + dx;
                    r.Width = r.Width - dx;
                    r.Height = r.Height - dy;
                    pts [2].X = r.Left;
                    pts [2].Y = r.Bottom - dpy;
                    pts [0].X = r.Left + dpx;
                    pts [0].Y = r.Bottom;
                    break;
                case BalloonTailCorner.TopLeft:
                    pts [1].X = r.Left;
                    pts [1].Y = r.Top;
                    r.X = r.X + dx;
                    r.Width = r.Width - dx;
                    r.Y = r.Y + dy;
                    r.Height = r.Height - dy;
                    pts [0].X = r.Left;
                    pts [0].Y = r.Top + dpy;
                    pts [2].X = r.Left + dpx;
                    pts [2].Y = r.Top;
                    break;
                case BalloonTailCorner.BottomRight:
                    pts [1].X = r.Right;
                    pts [1].Y = r.Bottom;
                    r.Width = r.Width - dx;
                    r.Height = r.Height - dy;
                    pts [0].X = r.Right;
                    pts [0].Y = r.Bottom - dpy;
                    pts [2].X = r.Right - dpx;
                    pts [2].Y = r.Bottom;
                    break;
            }
            return pts;
        }

		#region Load & Store

		protected override void Serialize(bool saving, IPersistBase pers)
		{
            int arrowPtX = 0;
            int arrowPtY = 0;
			base.Serialize(saving, pers);

            pers.Serialize("TailFactor", ref m_tailFactor, 12);
            pers.Serialize("CornerRadius", ref m_cornerRadius, 5);
            pers.Serialize("Shadow", ref m_shadow, 3);
            pers.Serialize("UseArrow", ref m_useArrow, false);
            // The enum is serialized through the object-returning overload, so the result has to
            // be assigned back for loading to take effect.
            m_tailCorner = (BalloonTailCorner) pers.Serialize("TailCorner", m_tailCorner, BalloonTailCorner.TopLeft);
            if(saving)
            {
                arrowPtX = m_arrowPt.X;
                arrowPtY = m_arrowPt.Y;
            }
            // Only the arrow point is stored. On load the vector in Width and Height is rebuilt by
            // AdjustTail, which means UseArrow, TailCorner and CornerRadius have to be read before
            // it.
            pers.Serialize("ArrowX", ref arrowPtX, 0);
            pers.Serialize("ArrowY", ref arrowPtY, 0);
            if(!saving)
            {
                m_arrowPt.X = arrowPtX;
                m_arrowPt.Y = arrowPtY;
                AdjustTail();
            }
            m_arrowCap = (SerializableArrowCap) pers.Serialize("ArrowCap", m_arrowCap, null, ObjFlags.None);
		}

		#endregion

        private struct BalloonArc
        {
            public BalloonArc (int nLeft, int nTop, int nWidth, int nHeight, 
                                 int nAngle1, int nAngle2) 
            {
                m_rc = new Rectangle (nLeft, nTop, nWidth, nHeight);
                m_nAngle1 = nAngle1;
                m_nAngle2 = nAngle2;
            }

            public void AppendToPath (GraphicsPath p) 
            {
                // A zero-size rectangle, as with a corner radius of 0, is given a zero-length line
                // in place of an arc, so the figure still passes through that corner and forms a
                // square corner.
                if (m_rc.Width == 0 || m_rc.Height == 0) 
                {
                    p.AddLine (m_rc.Location, m_rc.Location);
                    return;
                }
                p.AddArc (m_rc, m_nAngle1, m_nAngle2);
            }

            private Rectangle m_rc;
            private int m_nAngle1;
            private int m_nAngle2;
        }
    }
}
