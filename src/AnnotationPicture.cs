using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// The picture object draws a picture on the 2-D drawing field.
	/// </summary>
	public sealed class AnnotationPicture : AnnotationObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DravoTec.NetIEClient.Annotation.AnnotationPicture"/> class.
		/// </summary>
		public AnnotationPicture()
		{
			this.mode = AnnImageMode.Original;
		}

		/// <summary>
		/// Initializes a new instance showing the specified picture, sized to fit it.
		/// </summary>
		/// <param name="pic">The picture to draw.</param>
		public AnnotationPicture(Image pic) : this()
		{
			Picture = pic;
			SizeToFit();
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPICTURE/INTPAINT1/*'/>		
		protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
		{
			// NormalizeRectangle gives a box with positive size, so the image always lands at the
			// top-left corner even when r was dragged backwards.
			Rectangle b = NormalizeRectangle(r);
			if (hitTest)
			{
				gx.FillRectangle(Brushes.Black, b);
				return;
			}
			else
				gx.FillRectangle(FillBrush, b.X, b.Y, b.Width, b.Height);
			gx.DrawRectangle(BorderPen, b.Left, b.Top, b.Width, b.Height);
			if (image == null)
				return;
			int drawWidth = 0, drawHeight = 0;
			bool tile = false;
			double xScale = 0, yScale = 0;
			int xStep = 0, yStep = 0;
			Graphics g = gx.Graphics;
			Size size = Size;
			// A reversed rectangle mirrors the image. The source origin moves to the far edge and
			// the source size turns negative.
			bool flipX = r.Left > r.Right, flipY = r.Top > r.Bottom;
			
			int pw = BorderLine.Width;
			// A visible border eats into the image area. With a 2-pixel pen, 3 pixels come off the
			// width and the height.
			if (BorderLine.Color.A != 0)
			{	
				int delta = pw * 2 - 1;
				size.Width -= delta;
				size.Height -= delta;
			}
			switch(this.mode)
			{
				case AnnImageMode.Original:
				case AnnImageMode.Tile:
				default:
				{
					if (this.mode == AnnImageMode.Tile)
						tile = true;

					// This factor is DPI divided by 2540, the count of hundredths of a millimetre
					// in an inch. At 96 DPI it is about 0.0378.
					xScale = 0.0003937007874016 * g.DpiX;
					yScale = 0.0003937007874016 * g.DpiY;
					drawWidth = this.imageWidth;
					drawHeight = this.imageHeight;
					// Original and Tile draw at the image's own pixel size, cropped to the box and
					// never scaled up.
					drawWidth = Math.Min(drawWidth, size.Width);
					drawHeight = Math.Min(drawHeight, size.Height);
					xStep = (int) (drawWidth / xScale);
					yStep = (int) (drawHeight / yScale);
				}
				break;

				case AnnImageMode.Stretch:
				{
					// Stretch maps the whole image onto the whole box, so the source size is the
					// full image.
					drawWidth = size.Width;
					drawHeight = size.Height;
					xStep = this.imageWidth;
					yStep = this.imageHeight;

					break;
				}
			}

			int imageX = b.Left + pw;
			int imageY = b.Top + pw;
			do
			{
				int srcWidth = (this.mode == AnnImageMode.Stretch) ? xStep : drawWidth;
				int srcHeight = (this.mode == AnnImageMode.Stretch) ? yStep : drawHeight;
				gx.DrawImage(image, new Rectangle(imageX, imageY, drawWidth, drawHeight), flipX ? this.imageWidth : 0, flipY ? this.imageHeight : 0, flipX ? -srcWidth : srcWidth, flipY ? -srcHeight : srcHeight, GraphicsUnit.Pixel, (ImageAttributes) null);
				if (!tile)
					break;
				imageX += drawWidth;
				System.Drawing.Rectangle rect = DisplayBounds;
				// Tiling wraps to the next row at the right edge of DisplayBounds and stops once a
				// row starts below its bottom.
				if (imageX >= rect.Right)
				{
					imageX = rect.Left;
					imageY += drawHeight;
					if (imageY >= rect.Bottom)
						break;
				}
				// Tiles at the right and bottom edges are cut to the space that is left, so they
				// do not spill past the bounds.
				drawWidth = this.imageWidth;
				drawWidth = Math.Min(drawWidth, rect.Right - imageX);
				xStep = (int) (drawWidth / xScale);
				drawHeight = this.imageHeight;
				drawHeight = Math.Min(drawHeight, rect.Bottom - imageY);
				yStep = (int) (drawHeight / yScale);
			}
			while (tile);
		}

		internal void LoadFromStream(Stream stream)
		{
			Picture = Image.FromStream(stream);
			// The stream is kept open until ReleasePicture, because GDI+ may read from it for as
			// long as the image lives.
			imageStream = stream;
		}

		private System.Drawing.Image image;
		private Stream imageStream;
		private int imageWidth;
		private int imageHeight;

		private AnnImageMode mode;

		/// <summary>
		/// Represents the image filling algorithm.
		/// <seealso cref="AnnImageMode">AnnImageMode enumeration</seealso>
		/// </summary>
		public AnnImageMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
			}
		}

		/// <summary>
		/// Represents the picture that will be drawn on the 2-D drawing field.
		/// </summary>
		public Image Picture
		{
			get
			{	
				if (image != null)
					return image;
				else
					return null;
			}

			set
			{
				// Setting a new picture disposes the old image and closes its stream. A caller
				// must not go on using the old Image. Setting the same image again keeps it.
				if (value != image)
					this.ReleasePicture();
				image = value;
				
				// When the value is null, the old width and height stay as they were.
				if (value != null)
				{
					this.imageWidth = image.Width;
					this.imageHeight = image.Height;
				}
			}
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPICTURE/SIZETOFIT1/*'/>		
		public void SizeToFit()
		{
			Rectangle b = ObjectRect;
			// The box is the image size plus the border on both sides. A 100×50 image with a
			// 2-pixel border gives a 104×54 box.
			b.Width = this.imageWidth + BorderLine.Width * 2;
			b.Height = this.imageHeight + BorderLine.Width * 2;
			ObjectRect = b;
			RefreshBounds();
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPICTURE/SERIALIZE1/*'/>		
		protected override void Serialize(bool saving, IPersistBase pers)
		{
			base.Serialize(saving, pers);
			this.mode = (AnnImageMode) pers.Serialize("Mode", mode, AnnImageMode.Original);
			pers.Serialize("Picture", ref image);
			if (!saving)
			{
				// The cached size is refreshed after loading, because Paint and SizeToFit read
				// imageWidth and imageHeight, not the image.
				if (image != null)
				{
					this.imageWidth = image.Width;
					this.imageHeight = image.Height;
				}
			}
		}

		private void ReleasePicture()
		{
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
			if (imageStream != null)
			{
				imageStream.Close();
				imageStream = null;
			}
		}

		/// <include file='DocsST.xml' path='ANNOTATIONPICTURE/DISPOSE1/*'/>		
		protected override void Dispose(bool disposing)
		{
			this.ReleasePicture();
			base.Dispose(disposing);
		}
	}
}
