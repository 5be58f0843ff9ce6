namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// What a context menu acts on.
	/// </summary>
	public enum AnnotationMenuTarget
	{
		/// <summary>The selected annotations.</summary>
		Selection
	}
}
