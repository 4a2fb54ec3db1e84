using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Products.DocumentPackages;

namespace DRADELIN.Base.Products
{
	/// <summary>
	/// Базовый класс для всех продуктов
	/// </summary>
	public class Product : CoreValues
	{
		/// <summary>
		/// Пакет документов для данного типа продуктов
		/// </summary>
		protected DocumentPackage _documents = null;
		/// <summary>
		/// Null unless a derived class assigns _documents; callers must handle a product without a
		/// document package.
		/// </summary>
		public DocumentPackage Documents
		{
			get
			{
				return _documents;
			}
		}


		/// <summary>
		/// Дополнительные настройки данного продукта
		/// </summary>
		protected ProductSettings _settings = null;
		/// <summary>
		/// Null unless a derived class assigns _settings.
		/// </summary>
		public ProductSettings Settings
		{
			get
			{
				return _settings;
			}
		}
	}



	/// <summary>
	/// Базовый класс для дополнительных настроек всех продуктов
	/// </summary>
	public class ProductSettings
	{
	}
}
