/*
 * Draws a quarter of an ellipse inside the annotation rectangle, filled as a pie when a fill
 * colour is set, with the quarter chosen by the directions of the rectangle's width and height.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>Represents a <see cref="AnnotationObject">AnnotationObject</see> in the form of an arc.
	/// </summary>
	public sealed class AnnotationArc : AnnotationObject
	{
		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			double angle = 90.0;
			if (AnnotationGeometry.IsEmptyArea(r))
			{
				return;
			}
			Rectangle rectangle = this.NormalizeRectangle(r);
			int width = rectangle.Width;
			int height = rectangle.Height;
			// The ellipse is doubled so that one quarter of it spans the original width and
			// height.
			rectangle.Width = 2 * width;
			rectangle.Height = 2 * height;
			// For example, a positive width and height shift Y up and keep the start angle at 90.
			if (r.Width < 0)
			{
				rectangle.X -= width;
				if (r.Height < 0)
				{
					angle = 270.0;
				}
				else
				{
					rectangle.Y -= height;
					angle = 0.0;
				}
			}
			else
			{
				if (r.Height < 0)
				{
					angle = 180.0;
				}
				else
				{
					rectangle.Y -= height;
				}
			}
			if (this.FillColor != Color.Transparent)
			{
				gx.FillPie(this.FillBrush, rectangle, angle, 90.0);
			}
			gx.DrawArc(this.BorderPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, angle, 90.0);
		}
	}
}
