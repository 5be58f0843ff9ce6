namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// Operations particular to one kind of annotation (see AnnotationObject.ProcessCustomCommand).
	/// </summary>
	public enum AnnObjCustCmd
	{
	}
}
