using System;

namespace RennoLio
{
	/// <summary>
	/// Значение настройки Config по умолчанию, текстом
	/// </summary>
	public class ConfigAttribute : Attribute
	{
		public string String { get; set; }
	}

	/// <summary>
	/// Описание настройки Config
	/// </summary>
	public class DocumentationAttribute : Attribute
	{
		public DocumentationAttribute(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}
