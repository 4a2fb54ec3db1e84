namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Маркирует наличие Аннотации
	/// </summary>
	public interface IAnnotationHolder
	{
		/// <summary>
		/// Annotation text of the object.
		/// </summary>
		string Annotation { get; }
	}
}
