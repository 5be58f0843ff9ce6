/*
 * Paints an ellipse annotation by filling the rectangle from NormalizeRectangle with FillBrush,
 * then outlining it with BorderPen so the border lies over the fill.
 */
using System.Drawing;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	public sealed class AnnotationCircle : AnnotationObject
	{
		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			Rectangle rectangle = NormalizeRectangle(r);
			gx.FillEllipse(FillBrush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
			gx.DrawEllipse(BorderPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}
	}
}
