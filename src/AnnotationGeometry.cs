/*
 * Static integer geometry helpers for annotation rectangles and lines: setting or clearing flag
 * bits, rescaling a rectangle between two scale points, reading or writing its four bounds through
 * one persistence call, and clipping a line segment to a rectangle. The methods share no state and
 * can be called in any order. ClipLine relies on the two private intersection helpers, which
 * return Point.Empty when there is no usable crossing.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.Windows.Forms;

using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient.Annotation 
{
	#region annotation helper class
	internal class AnnotationGeometry
	{
		internal static AnnotationFlags ApplyFlag(AnnotationFlags flags, AnnotationFlags flag, bool set)
		{
			// Clears the given bits when set is false and ORs them in otherwise, so several bits
			// can be passed at once.
			if (!set)
			{
				return flags & ~flag;
			}
			return flags | flag;
		}
		internal static void ScaleRect(ref Rectangle rect, Point newScale, Point oldScale)
		{
			// Scaling is skipped when either scale point is (0,0).
			if (!newScale.IsEmpty && !oldScale.IsEmpty)
			{
				// Multiplying before dividing keeps integer precision, e.g. X=10, new 3, old 2
				// gives 30/2=15.
				rect.X = rect.X * newScale.X / oldScale.X;
				rect.Width = rect.Width * newScale.X / oldScale.X;
				rect.Y = rect.Y * newScale.Y / oldScale.Y;
				rect.Height = rect.Height * newScale.Y / oldScale.Y;
			}
		}
		internal static void SerializeBounds(bool saving, IPersistBase persist, string prefix, ref Rectangle rect)
		{
			int left = 0;
			int top = 0;
			int width = 0;
			int height = 0;
			// The same Serialize calls serve saving and loading through ref; on load the locals
			// start at 0 and receive the stored values.
			if (saving)
			{
				left = rect.X;
				top = rect.Y;
				width = rect.Width;
				height = rect.Height;
				persist.Serialize(prefix+"Left", ref left, 0);
				persist.Serialize(prefix+"Top", ref top, 0);
				persist.Serialize(prefix+"Width", ref width, 0);
				persist.Serialize(prefix+"Height", ref height, 0);
			} 
			else
			{
				persist.Serialize(prefix+"Left", ref left, 0);
				persist.Serialize(prefix+"Top", ref top, 0);
				persist.Serialize(prefix+"Width", ref width, 0);
				persist.Serialize(prefix+"Height", ref height, 0);
				rect.X = left;
				rect.Y = top;
				rect.Width = width;
				rect.Height = height;
			}
		}

		#region 2D line segment and rectangle clipping

		internal static void InflateBySign(ref Rectangle rect, int dx, int dy)
		{
			int signedDx;
			// With Left > Right (negative width), a plain Inflate would shrink the rectangle, so
			// the sign is flipped to keep growing outward on each axis.
			signedDx = (rect.Left<=rect.Right) ? dx : (-dx);
			rect.Inflate(signedDx, rect.Top<=rect.Bottom ? dy : (-dy));
		}
		internal static bool IsEmptyArea(Rectangle rect)
		{
			return rect.Width==0 || rect.Height==0;
		}

		private static Point IntersectHorizontal(ref Point p1, ref Point p2, ref Rectangle rect, int y)
		{
			int x;
			if (!(p1.Y == p2.Y))
			{
				// Linear interpolation, e.g. p1=(0,0), p2=(10,20), y=10 gives x=5; a horizontal
				// segment has no single crossing.
				x = p1.X+((p2.X-p1.X)*(y-p1.Y))/(p2.Y-p1.Y);
				if (rect.Left <= x && x <= rect.Right)
				{
					return new Point(x, y);
				}
			}
			return Point.Empty;
		}
		private static Point IntersectVertical(ref Point p1, ref Point p2, ref Rectangle rect, int x)
		{
			int y;
			if (!(p2.X == p1.X))
			{
				y = p1.Y+((p2.Y-p1.Y)*(x-p1.X))/(p2.X-p1.X);
				if (rect.Top <= y && y <= rect.Bottom)
				{
					return new Point(x, y);
				}
			}
			return Point.Empty;
		}

		/// <summary>
		/// Returns false only when both endpoints lie outside; otherwise each outside endpoint is
		/// moved onto the left, right, top and bottom edges in turn, and every step uses the points
		/// the previous steps produced.
		/// </summary>
		internal static bool ClipLine(ref Point p1, ref Point p2, ref Rectangle rect)
		{
			Point cross;
			if (!rect.Contains(p1) && !rect.Contains(p2))
			{
				return false;
			}
			if (p1.X < rect.Left || p2.X < rect.Left)
			{
				cross = IntersectVertical(ref p1, ref p2, ref rect, rect.Left);
				if (!cross.IsEmpty)
				{
					// The endpoint with the smaller X is the one left of the edge, so it is the
					// one replaced.
					if (p1.X < p2.X)
						p1 = cross;
					else
						p2 = cross;
				}
			}
			if (p1.X > rect.Right || p2.X > rect.Right)
			{
				cross = IntersectVertical(ref p1, ref p2, ref rect, rect.Right);
				if (!cross.IsEmpty)
				{
					if (p1.X < p2.X)
						p2 = cross;
					else
						p1 = cross;
				}
			}
			if (p1.Y < rect.Top || p2.Y < rect.Top)
			{
				cross = IntersectHorizontal(ref p1, ref p2, ref rect, rect.Top);
				if (!cross.IsEmpty)
				{
					if (p1.Y < p2.Y)
						p1 = cross;
					else
						p2 = cross;
				}
			}
			if (p1.Y > rect.Bottom || p2.Y > rect.Bottom)
			{
				cross = IntersectHorizontal(ref p1, ref p2, ref rect, rect.Bottom);
				if (!cross.IsEmpty)
				{
					if (p1.Y < p2.Y)
						p2 = cross;
					else
						p1 = cross;
				}
			}
			return true;
		}

		#endregion
	}
	#endregion
}
