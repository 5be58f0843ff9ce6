namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// How an annotation is tied to chart values.
	/// </summary>
	public enum AttachMode
	{
		/// <summary>Placed in pixels.</summary>
		None,
		/// <summary>One aligned point sits on a chart value.</summary>
		Point,
		/// <summary>Both corners sit on chart values.</summary>
		Elastic
	}
}
