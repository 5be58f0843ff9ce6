/*
 * Paints a rectangle annotation by filling the rectangle from NormalizeRectangle with FillBrush,
 * then outlining it with BorderPen over the fill.
 */
using System.Drawing;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	public sealed class AnnotationRectangle : AnnotationObject
	{
		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			Rectangle rectangle = NormalizeRectangle(r);
			gx.FillRectangle(FillBrush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
			gx.DrawRectangle(BorderPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
		}
	}
}
