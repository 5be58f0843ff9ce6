namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// How a picture fills its annotation.
	/// </summary>
	public enum AnnImageMode
	{
		/// <summary>At its own size, cropped to the bounds.</summary>
		Original = 0,
		/// <summary>Repeated over the bounds.</summary>
		Tile,
		/// <summary>Stretched to the bounds.</summary>
		Stretch
	}
}
