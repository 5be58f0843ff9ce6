namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Handles an event about one annotation object.
	/// </summary>
	public delegate void AnnotationEventHandler(object sender, AnnotationEventArgs e);
}
