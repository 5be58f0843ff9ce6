/*
 * Saves and loads an AdjustableArrowCap through IPersistBase. Each property is handed to the
 * persister with a default, and the result is written back, so the same sequence serves both
 * directions.
 */
using DravoTec.NetIEClient.Internal;
using System.Drawing.Drawing2D;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Represents the customized cap object
	/// </summary>
	public sealed class SerializableArrowCap : IPersistable
	{
		internal AdjustableArrowCap arrowCap;

		/// <summary>
		/// default ctor
		/// </summary>
		public SerializableArrowCap()
		{
		}

		/// <summary>
		/// Wraps the specified AdjustableArrowCap.
		/// </summary>
		/// <param name="adjustableArrow">The arrow cap to persist.</param>
		public SerializableArrowCap(AdjustableArrowCap adjustableArrow)
		{
			arrowCap = adjustableArrow;
		}

		void IPersistable.Serialize(bool saving, IPersistBase pers)
		{
			// After the default constructor nothing is wrapped, so a filled 5x5 cap is created to
			// give loaded values a target.
			if (arrowCap == null)
				arrowCap = new AdjustableArrowCap(5f, 5f, true);
 
			// Keys and their order must match between saving and loading. Enum values pass through
			// the object overload and are cast back.
			arrowCap.BaseCap = (LineCap) pers.Serialize("BaseCap", arrowCap.BaseCap, LineCap.Triangle);
			float baseInset = arrowCap.BaseInset;
			pers.Serialize("BaseInset", ref baseInset, 1.0f);
			arrowCap.BaseInset = baseInset;
			bool filled = arrowCap.Filled;
			pers.Serialize("Filled", ref filled, true);
			arrowCap.Filled = filled;
			float height = arrowCap.Height;
			pers.Serialize("Height", ref height, 5f);
			arrowCap.Height = height;
			float width = arrowCap.Width;
			pers.Serialize("Width", ref width, 5f);
			arrowCap.Width = width;
			float middleInset = arrowCap.MiddleInset;
			pers.Serialize("MiddleInset", ref middleInset, 0f);
			arrowCap.MiddleInset = middleInset;
			arrowCap.StrokeJoin = (LineJoin) pers.Serialize("StrokeJoin", arrowCap.StrokeJoin, LineJoin.Miter);
			float widthScale = arrowCap.WidthScale;
			pers.Serialize("WidthScale", ref widthScale, 1.0f);
			arrowCap.WidthScale = widthScale;
		}
	}
}
