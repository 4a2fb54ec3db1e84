using DRADELIN.Images.Dom;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Контракт интерфейса объектов,
	/// имеющих в своем составе изображение
	/// </summary>
	public interface IImagesHolder
	{
		/// <summary>
		/// Images attached to the object.
		/// </summary>
		XImagesContainer Images { get; set; }
	}
}
