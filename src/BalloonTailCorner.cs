namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// The corner of a balloon that its tail leaves from, in clockwise order.
	/// </summary>
	public enum BalloonTailCorner
	{
		TopLeft = 0,
		TopRight = 1,
		BottomRight = 2,
		BottomLeft = 3
	}
}
