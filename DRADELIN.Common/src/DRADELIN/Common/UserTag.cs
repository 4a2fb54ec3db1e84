using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DRADELIN.Common
{
	/// <summary>
	/// Блок UserTags в шаблоне
	/// </summary>
	internal class UserTag
	{
		/// <summary>
		/// Имя тега
		/// </summary>
		public string Name { get; set; }

		#region Option поля

		/// <summary>
		/// Вычисляемый тег как обычное число
		/// </summary>
		public string Sum { get; set; }

		#endregion

		#region Extended поля

		/// <summary>
		/// Вычисляемый тег как текст
		/// </summary>
		public string Text { get; set; }

		#endregion

		/// <summary>
		/// Создает тег
		/// </summary>
		/// <param name="node">"UserTag/Option" или "UserTag/Extended" элемент</param>
		/// <returns>Тег</returns>
		public static UserTag Create(XmlNode node)
		{
			// Attribute names become dictionary keys, so "name" is matched case-sensitively.
			Dictionary<string, XmlAttribute> attributes = node.Attributes.Cast<XmlAttribute>().ToDictionary(x => x.Name);

			// The tag must carry a "name" attribute; otherwise the whole element is put into the
			// error message to locate it.
			if (attributes == null || attributes.Count == 0 || !attributes.ContainsKey("name"))
			{
				throw new Exception("В шаблоне в блоке UserTags один или несколько элементов не найден обязательный аттрибут 'name':\n" + node.OuterXml);
			}

			// Text keeps the element's inner XML as written, markup included, not just its text.
			// Sum stays null when the "sum" attribute is absent.
			return new UserTag
			{
				Name = node.Attributes["name"].Value,
				Sum = attributes.TryGetValue("sum", out System.Xml.XmlAttribute val) ? val.Value : null,
				Text = node.InnerXml
			};
		}
	}
}
