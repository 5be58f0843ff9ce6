using System.Drawing;
using System.Drawing.Drawing2D;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Represents the path object. This path object will scale when resizing.
	/// </summary>
	public sealed class AnnotationPath : AnnotationObject
	{
		private GraphicsPath path;
		private Rectangle originalBounds;

		/// <summary>
		/// Initializes a new instance of the <see cref="DravoTec.NetIEClient.Annotation.AnnotationPath"/> class.
		/// </summary>
		public AnnotationPath()
		{
		}

		/// <summary>
		/// Initializes a new instance drawing the specified path.
		/// </summary>
		/// <param name="path">The path to draw.</param>
		public AnnotationPath(GraphicsPath path)
		{
			this.path = path;
			this.UpdateBounds();
			RefreshBounds();
		}
		
		private void UpdateBounds()
		{
			// Bounds are cut down to whole numbers. The unscaled bounds are remembered so that
			// later resizes can be turned into scale factors.
			RectangleF b = path.GetBounds();
			ObjectRect = new Rectangle((int) b.X, (int) b.Y, (int) b.Width, (int) b.Height);
			originalBounds = ObjectRect;
		}

		internal override HitFlag HitTest(Point point)
		{
			// A path never reports a hit, so it cannot be picked with the mouse.
			return HitFlag.NoHit;
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPATH/INTPAINT1/*'/>		
		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			Rectangle b = ObjectRect;
			// A zero-width or zero-height original, such as a straight line, has nothing to scale
			// on that axis and keeps a scale of 1. Only an exactly zero scale is skipped.
			float xScale = (float)b.Width / (float)originalBounds.Width, yScale = (float)b.Height / (float)originalBounds.Height;
			if (originalBounds.Width == 0)
				xScale = 1;
			if (originalBounds.Height == 0)
				yScale = 1;
			if (xScale == 0 || yScale == 0)
				return;
			Matrix saved = gx.Transform;
			// Append order: first move the path to the origin, then scale, then move it to the
			// current box. The saved transform is put back afterwards.
			gx.TranslateTransform(-originalBounds.X, -originalBounds.Y, MatrixOrder.Append);
			gx.ScaleTransform(xScale, yScale, MatrixOrder.Append);
			gx.TranslateTransform(b.X, b.Y, MatrixOrder.Append);
			gx.FillPath(FillBrush, path);
			gx.DrawPath(BorderPen, path);
			gx.Transform = saved;
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPATH/SERIALIZE1/*'/>		
		protected override void Serialize(bool saving, IPersistBase pers)
		{
			PointF[] points = null;
			int count = 0;
			byte[] types = null;
			// Points are stored as a count followed by x, y and type for each point. Loading must
			// read them in this same order.
			if (saving)
			{
				count = path.PointCount;
				points = path.PathPoints;
				types = path.PathTypes;
			}
			pers.Serialize("Count", ref count, 0);
			if (!saving)
				points = new PointF[count];
			if (!saving)
				types = new byte[count];
			float x = 0f, y = 0f;
			short type = 0;
			int i;
			for (i = 0; i < count; i++)
			{
				if (saving)
				{
					x = points[i].X;
					y = points[i].Y;
					type = types[i];
				}
				pers.Serialize("", ref x, 0f);
				pers.Serialize("", ref y, 0f);
				// Path type bytes are stored as a short and cast back to byte on load.
				pers.Serialize("", ref type, (short) 0);
				if (!saving)
				{
					points[i].X = x;
					points[i].Y = y;
					types[i] = (byte) type;
				}
			}
			if (!saving)
			{
				// Rebuilding the path resets ObjectRect to the path's own bounds. Calling
				// base.Serialize afterwards lets the stored rectangle override it.
				path = new GraphicsPath(points, types);
				this.UpdateBounds();
			}
			base.Serialize(saving, pers);
		}
	}
}
