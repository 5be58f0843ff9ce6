namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Handles an annotation command event; setting Handled stops the built-in command.
	/// </summary>
	public delegate void AnnotationCommandEventHandler(object sender, AnnotationCommandEventArgs e);
}
