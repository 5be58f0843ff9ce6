// Stand-in for the host chart: the drawing surface, text drawing and line style that the chart
// hands to its extensions. The real host is not available; this is only what the extension calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace DravoTec.NetIEClient
{
	/// <summary>Kind of colour a chart element takes.</summary>
	public enum ElementColor
	{
		Rich
	}

	/// <summary>Colour, width and dash style of a drawn line.</summary>
	public class Line : Internal.IPersistable
	{
		public Line(ElementColor kind)
		{
			Color = Color.Black;
			Width = 1;
			Style = DashStyle.Solid;
		}

		public Color Color { get; set; }
		public int Width { get; set; }
		public DashStyle Style { get; set; }

		/// <summary>A new pen for this line; Color.Empty takes the line's own colour.</summary>
		public Pen CreatePen(Color color)
		{
			Pen pen = new Pen(color.IsEmpty ? Color : color, Width);
			pen.DashStyle = Style;
			return pen;
		}

		void Internal.IPersistable.Serialize(bool saving, Internal.IPersistBase pers)
		{
			Color color = Color;
			int width = Width;
			pers.Serialize("Color", ref color);
			pers.Serialize("Width", ref width, 1);
			Color = color;
			Width = width;
			Style = (DashStyle)pers.Serialize("Style", Style, DashStyle.Solid);
		}
	}
}

namespace DravoTec.NetIEClient.Internal
{
	/// <summary>The drawing surface handed to extensions.</summary>
	public interface IGraphicsEx : IDisposable
	{
		Graphics Graphics { get; }
		/// <summary>The UI object that what is drawn now belongs to.</summary>
		object CurrentObject { get; set; }
		Matrix Transform { get; set; }
		void TranslateTransform(float dx, float dy, MatrixOrder order);
		void ScaleTransform(float sx, float sy, MatrixOrder order);
		void FillRectangle(Brush brush, Rectangle rc);
		void FillRectangle(Brush brush, int x, int y, int width, int height);
		void DrawRectangle(Pen pen, Rectangle rc);
		void DrawRectangle(Pen pen, int x, int y, int width, int height);
		void FillEllipse(Brush brush, int x, int y, int width, int height);
		void DrawEllipse(Pen pen, int x, int y, int width, int height);
		void FillPie(Brush brush, Rectangle rc, double startAngle, double sweepAngle);
		void DrawArc(Pen pen, int x, int y, int width, int height, double startAngle, double sweepAngle);
		void DrawLine(Pen pen, int x1, int y1, int x2, int y2);
		void FillPath(Brush brush, GraphicsPath path);
		void DrawPath(Pen pen, GraphicsPath path);
		void FillPolygon(Brush brush, Point[] points);
		void DrawPolygon(Pen pen, Point[] points);
		void DrawImage(Image image, Rectangle dest, int srcX, int srcY, int srcWidth, int srcHeight, GraphicsUnit unit, ImageAttributes attributes);
	}

	/// <summary>IGraphicsEx over a GDI+ Graphics, which it owns and disposes.</summary>
	public class GraphicsEx : IGraphicsEx
	{
		Graphics g;

		public GraphicsEx(Graphics g)
		{
			this.g = g;
		}

		public Graphics Graphics { get { return g; } }
		public object CurrentObject { get; set; }
		public Matrix Transform { get { return g.Transform; } set { g.Transform = value; } }

		public void TranslateTransform(float dx, float dy, MatrixOrder order) { g.TranslateTransform(dx, dy, order); }
		public void ScaleTransform(float sx, float sy, MatrixOrder order) { g.ScaleTransform(sx, sy, order); }
		public void FillRectangle(Brush brush, Rectangle rc) { g.FillRectangle(brush, rc); }
		public void FillRectangle(Brush brush, int x, int y, int width, int height) { g.FillRectangle(brush, x, y, width, height); }
		public void DrawRectangle(Pen pen, Rectangle rc) { g.DrawRectangle(pen, rc); }
		public void DrawRectangle(Pen pen, int x, int y, int width, int height) { g.DrawRectangle(pen, x, y, width, height); }
		public void FillEllipse(Brush brush, int x, int y, int width, int height) { g.FillEllipse(brush, x, y, width, height); }
		public void DrawEllipse(Pen pen, int x, int y, int width, int height) { g.DrawEllipse(pen, x, y, width, height); }
		public void FillPie(Brush brush, Rectangle rc, double startAngle, double sweepAngle) { g.FillPie(brush, rc, (float)startAngle, (float)sweepAngle); }
		public void DrawArc(Pen pen, int x, int y, int width, int height, double startAngle, double sweepAngle) { g.DrawArc(pen, x, y, width, height, (float)startAngle, (float)sweepAngle); }
		public void DrawLine(Pen pen, int x1, int y1, int x2, int y2) { g.DrawLine(pen, x1, y1, x2, y2); }
		public void FillPath(Brush brush, GraphicsPath path) { g.FillPath(brush, path); }
		public void DrawPath(Pen pen, GraphicsPath path) { g.DrawPath(pen, path); }
		public void FillPolygon(Brush brush, Point[] points) { g.FillPolygon(brush, points); }
		public void DrawPolygon(Pen pen, Point[] points) { g.DrawPolygon(pen, points); }

		/// <summary>A negative source width or height mirrors the image along that axis.</summary>
		public void DrawImage(Image image, Rectangle dest, int srcX, int srcY, int srcWidth, int srcHeight, GraphicsUnit unit, ImageAttributes attributes)
		{
			Rectangle src = new Rectangle(Math.Min(srcX, srcX + srcWidth), Math.Min(srcY, srcY + srcHeight), Math.Abs(srcWidth), Math.Abs(srcHeight));
			int left = srcWidth < 0 ? dest.Right : dest.Left, right = srcWidth < 0 ? dest.Left : dest.Right;
			int top = srcHeight < 0 ? dest.Bottom : dest.Top, bottom = srcHeight < 0 ? dest.Top : dest.Bottom;
			g.DrawImage(image, new Point[] { new Point(left, top), new Point(right, top), new Point(left, bottom) }, src, unit, attributes);
		}

		public void Dispose()
		{
			if (g != null)
				g.Dispose();
			g = null;
		}
	}

	/// <summary>Text layout flags.</summary>
	[Flags]
	public enum DrawTextStyles
	{
		WordWrap = 1,
		NoClip = 2
	}

	/// <summary>Draws text in a colour and alignment, turned by an angle in tenths of a degree.</summary>
	public sealed class DrawText : IDisposable
	{
		readonly SolidBrush brush;
		readonly StringFormat format;
		readonly int angle;
		readonly bool antiAlias;

		public DrawText(Color color, StringAlignment align, StringAlignment lineAlign, DrawTextStyles styles, int angle, bool antiAlias)
		{
			brush = new SolidBrush(color);
			format = new StringFormat();
			format.Alignment = align;
			format.LineAlignment = lineAlign;
			if ((styles & DrawTextStyles.WordWrap) == 0)
				format.FormatFlags |= StringFormatFlags.NoWrap;
			if ((styles & DrawTextStyles.NoClip) != 0)
				format.FormatFlags |= StringFormatFlags.NoClip;
			this.angle = angle;
			this.antiAlias = antiAlias;
		}

		/// <summary>
		/// Lays the text out in rc, in rc's own width and height, turned counter-clockwise about
		/// rc's centre.
		/// </summary>
		public void DrawString(IGraphicsEx g, Font font, string text, ref Rectangle rc)
		{
			Graphics gr = g.Graphics;
			GraphicsState state = gr.Save();
			if (antiAlias)
				gr.TextRenderingHint = TextRenderingHint.AntiAlias;
			gr.TranslateTransform(rc.X + rc.Width / 2f, rc.Y + rc.Height / 2f);
			gr.RotateTransform(-angle / 10f);
			gr.DrawString(text, font, brush, new RectangleF(-rc.Width / 2f, -rc.Height / 2f, rc.Width, rc.Height), format);
			gr.Restore(state);
		}

		public void Dispose()
		{
			brush.Dispose();
			format.Dispose();
		}
	}
}
