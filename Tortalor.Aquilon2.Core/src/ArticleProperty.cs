/*
 * Defines a property whose value is a list of article blocks kept as XML items, building on
 * XMLProperty. Reading TypedValue takes the list from the base, sorts it and every nested SubItems
 * list by Order through ArticleElement.CompareTo, and returns that same list. Writing passes
 * straight to the base without sorting. Each nested block type saves its fields as XML attributes
 * in WriteFields and restores them by attribute name in ReadFields, then calls ArticleElement for
 * Title and Order. The constructors and Clone follow the same pattern as the other property
 * classes.
 */
namespace Tortalor.Aquilon2.Core
{
    #region Using

    using System;
    using System.Xml;
    using Tortalor.KORM;
    using static Tortalor.KORM.ORM;
    using System.Collections.Generic;

    #endregion

    #region ArticleProperty

    /// <summary>
    /// Article content is kept as XML items; the typed value is a tree of article elements.
    /// </summary>
    [ClassMap("Properties_{CatalogId}")]
    [Serializable]
    public class ArticleProperty : XMLProperty
    {
        #region Constructors
		/// <summary>
		/// The four short constructors run the base constructor first, then call Init with a
		/// quoted-empty default and the article type tag.
		/// </summary>
		public ArticleProperty()
		{
			Init("''", PropertyType.ArticleProperty);
		}
		public ArticleProperty(ContentLanguage currentLanguage)
			:base(currentLanguage)
		{
			Init("''", PropertyType.ArticleProperty);
		}
		public ArticleProperty(ContentLanguage currentLanguage, long catalogId)
			:base(currentLanguage, catalogId)
		{
			Init("''", PropertyType.ArticleProperty);
		}
		public ArticleProperty(ContentLanguage currentLanguage, long catalogId, long id)
			:base(currentLanguage, catalogId, id)
		{
			Init("''", PropertyType.ArticleProperty);
		}

		/// <summary>
		/// Unlike the short constructors, this one calls no Init; defaultValue and ptype are handed
		/// to the base as given, which is how Clone keeps them.
		/// </summary>
		public ArticleProperty(long id, string title, string description, string metaTitle, string metaDescription,
			string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor,
			long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex,
			EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value,
			PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId,
			string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem) : 
			base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
			lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group,
			isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {
        } 
		#endregion

		/// <summary>
		/// Builds the copy through the full constructor so it stays an ArticleProperty. Current
		/// language and value object are shared with the source, while author, owner and group
		/// objects are passed as null and only their ids are kept.
		/// </summary>
		public override object Clone()
		{
            return new ArticleProperty(_ID, this._title.Clone().ToString(), this._description.Clone().ToString(), 
				this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), 
				this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification, 
				null, this._ownerId, this._sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId, 
				this._ptype, this._value, null, _isGlobal, _isLingual, _isMain, _isGroup, _holderId, 
				_additionalInfo, _systemDefaultValue, _alias, _isRequired, _isUnique, _isSystem);
		}

		#region NotMappedFields
		/// <summary>
		/// Each read sorts the items and their subitems by Order, in place, before returning them.
		/// </summary>
		[PropertyMap(Ignore = true)]
		public new List<XMLItem> TypedValue
		{
			get
			{
				// The list is kept in _xmlItems and sorted in place, so the caller receives the
				// very list that was reordered, and any other holder of that list sees the new
				// order too.
				_xmlItems = base.TypedValue;
				SortArticElements(_xmlItems);
				return _xmlItems;
			}
			set
			{
				// No sorting happens here; a list set out of order stays that way until the next
				// read.
				base.TypedValue = value;
			}
		}
		#endregion NotMappedFields

		/// <summary>
		/// Recursive: every level of subitems is sorted too.
		/// </summary>
		private void SortArticElements(List<XMLItem> items)
		{
			// List.Sort with the default comparer reaches ArticleElement.CompareTo. The sort is
			// not stable, so two items with the same Order, for example both 2, may swap places
			// between reads.
			items.Sort();
			foreach(XMLItem item in items)
			{
				// Recursion stops at items whose SubItems list is empty.
				SortArticElements(item.SubItems);
			}
		}

		/// <summary>
		/// Both overrides only call the base, so a page round-trips through XML with just its Title
		/// and Order.
		/// </summary>
		public class ArticlePage : ArticleProperty.ArticleElement
		{
			protected override void ReadFields(XmlReader reader)
			{
				base.ReadFields(reader);
			}

			protected override void WriteFields(XmlWriter writer)
			{
				base.WriteFields(writer);
			}
		}

		#region ArticleElement

		/// <summary>
		/// Base of all article blocks; Title and Order go to XML attributes and Order defines sort
		/// position.
		/// </summary>
		public abstract class ArticleElement : XMLItem, IComparable
		{
			string _title = "";
			long   _order;

			protected ArticleElement()
			{ }

			protected ArticleElement(string title, long order)
			{
				Title = title;
				Order = order;
			}

			public string Title
			{
				get { return _title; }
				set { _title = value; }
			}
			public long Order
			{
				get { return _order; }
				set { _order = value; }
			}

			protected override void WriteFields(XmlWriter writer)
			{
				// Order is written in decimal with ToString and read back by Int64.Parse in
				// ReadFields, so an Order of 12 is stored as the attribute value "12".
				writer.WriteAttributeString("Title", Title);
				writer.WriteAttributeString("Order", Order.ToString());
			}

			protected override void ReadFields(XmlReader reader)
			{
				// The XmlReader indexer returns null for a missing attribute, so an absent Title
				// becomes null rather than the initial empty string.
				Title = reader["Title"];
				// Throws if Order is missing or not an integer.
				Order = Int64.Parse(reader["Order"]);
			}

			/// <summary>
			/// Assumes other is an ArticleElement; any other type gives a null reference.
			/// </summary>
			public int CompareTo(object other)
			{
				// Order alone decides the result: 3 against 5 gives -1, 5 against 3 gives 1, and
				// equal Orders give 0. Title and content are ignored.
				if (Order == (other as ArticleElement).Order)
				{
					return 0;
				}
				else if (Order > (other as ArticleElement).Order)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}


		}
		#endregion ArticleElement

		#region ArticleText

		/// <summary>
		/// A text block; Text is stored as an attribute beside Title and Order.
		/// </summary>
		public class ArticleText : ArticleElement
		{
			string _text = "";

			public ArticleText()
			{}
			public ArticleText(string title, long order, string text)
				: base(title, order)
			{
				Text = text;
			}

			public string Text
			{
				get { return _text; }
				set { _text = value; }
			}

			/// <summary>
			/// Subclasses write their own attributes, then call base for Title and Order.
			/// </summary>
			protected override void WriteFields(XmlWriter writer)
			{
				writer.WriteAttributeString("Text", Text);
				base.WriteFields(writer);
			}

			protected override void ReadFields(XmlReader reader)
			{
				// Attributes are looked up by name, so the order they were written in does not
				// matter; a missing Text attribute yields null.
				Text = reader["Text"];
				base.ReadFields(reader);
			}
		}
		#endregion ArticleText

		#region ArticleDigest

		/// <summary>
		/// Holds nothing beyond Title and Order; both overrides simply defer to ArticleElement.
		/// </summary>
		public class ArticleDigest : ArticleElement
		{
			public ArticleDigest()
			{
			}
			public ArticleDigest(string title, long order)
				: base(title, order)
			{
			}

			protected override void WriteFields(XmlWriter writer)
			{
				base.WriteFields(writer);
			}

			protected override void ReadFields(XmlReader reader)
			{
				base.ReadFields(reader);
			}
		}
		#endregion ArticleDigest

		#region ArticleLink

		/// <summary>
		/// A link block whose Url and Target are saved as attributes next to Title and Order.
		/// </summary>
		public class ArticleLink : ArticleElement
		{
			string _url = "";
			string _target = "";

			public ArticleLink()
			{ }

			public ArticleLink(string title, long order, string url, string target)
				: base(title, order)
			{
				Url = url;
				Target = target;
			}

			public string Url
			{
				get { return _url; }
				set { _url = value; }
			}
			public string Target
			{
				get { return _target; }
				set { _target = value; }
			}

			protected override void WriteFields(XmlWriter writer)
			{
				writer.WriteAttributeString("Url", Url);
				writer.WriteAttributeString("Target", Target);
				base.WriteFields(writer);
			}

			protected override void ReadFields(XmlReader reader)
			{
				// Reads Target before Url, the reverse of WriteFields, which has no effect because
				// lookup is by attribute name.
				Target = reader["Target"];
				Url = reader["Url"];
				base.ReadFields(reader);
			}
		}
		#endregion ArticleLink

		#region ArticleVideo

		/// <summary>
		/// A video block: Id, Service, Width and Height are attributes, with the two sizes written
		/// as decimal integers.
		/// </summary>
		public class ArticleVideo : ArticleElement
		{
			int _width;
			int _height;
			string _id = "";
			string _service = "";

			public ArticleVideo()
			{ }

			public ArticleVideo(string title, long order, string id, int width, int height, string service)
				: base(title, order)
			{
				Id = id;
				Width = width;
				Height = height;
				Service = service;
			}

			public string Id
			{
				get { return _id; }
				set { _id = value; }
			}

			public string Service
			{
				get { return _service; }
				set { _service = value; }
			}

			public int Width
			{
				get { return _width; }
				set { _width = value; }
			}

			public int Height
			{
				get { return _height; }
				set { _height = value; }
			}

			protected override void WriteFields(XmlWriter writer)
			{
				writer.WriteAttributeString("Id", Id);
				writer.WriteAttributeString("Service", Service);
				// Width and Height are written with int ToString, so ReadFields can parse them
				// back with Int32.Parse.
				writer.WriteAttributeString("Width", Width.ToString());
				writer.WriteAttributeString("Height", Height.ToString());
				
				base.WriteFields(writer);
			}

			/// <summary>
			/// Service is set twice; the second read, from the Service attribute, is the value that
			/// remains.
			/// </summary>
			protected override void ReadFields(XmlReader reader)
			{
				Service = reader["Target"];
				Id = reader["Id"];
				// Width and Height must parse as integers here, unlike ArticleImage, which falls
				// back to 0.
				Width = Int32.Parse(reader["Width"]);
				Height = Int32.Parse(reader["Height"]);
				Service = reader["Service"];
				base.ReadFields(reader);
			}
		}
		#endregion ArticleVideo

		#region ArticleImage

		public class ArticleImage : ArticleElement
		{
			int _width;
			int _height;
			string _image = "";
			string _annotation = "";
			string _copyright = "";

			public ArticleImage()
			{
			}
			public ArticleImage(string title, long order, string image, string annotation, string copyright,
				int width, int height)
				: base(title, order)
			{
				Image = image;
				Annotation = annotation;
				Copyright = copyright;
				Width = width;
				Height = height;
			}

			public int Width
			{
				get { return _width; }
				set { _width = value; }
			}

			public int Height
			{
				get { return _height; }
				set { _height = value; }
			}

			public string Image
			{
				get { return _image; }
				set { _image = value; }
			}

			public string Annotation
			{
				get { return _annotation; }
				set { _annotation = value; }
			}

			public string Copyright
			{
				get { return _copyright; }
				set { _copyright = value; }
			}

			protected override void WriteFields(XmlWriter writer)
			{
				writer.WriteAttributeString("Image", Image);
				writer.WriteAttributeString("Annotation", Annotation);
				writer.WriteAttributeString("Copyright", Copyright);
				writer.WriteAttributeString("Width", Width.ToString());
				writer.WriteAttributeString("Height", Height.ToString());
				base.WriteFields(writer);
			}

			protected override void ReadFields(XmlReader reader)
			{
				Image = reader["Image"];
				Annotation = reader["Annotation"];
				Copyright = reader["Copyright"];
				// Missing or malformed Width or Height becomes 0 instead of failing the read.
				try
				{
					Width = Int32.Parse(reader["Width"]);
				}
				catch
				{
					Width = 0;
				}
				try
				{
					Height = Int32.Parse(reader["Height"]);
				}
				catch
				{
					Height = 0;
				}
				base.ReadFields(reader);
			}
		}
		#endregion ArticleImage

		#region ArticleQuestionAnswer

		/// <summary>
		/// A question-and-answer block whose Question and Answer are saved as attributes.
		/// </summary>
		public class ArticleQuestionAnswer : ArticleElement
		{
			string _question = "";
			string _answer = "";

			public ArticleQuestionAnswer()
			{
			}
			public ArticleQuestionAnswer(string title, long order, string question, string answer)
				: base(title, order)
			{
				Question = question;
				Answer = answer;
			}

			public string Question
			{
				get { return _question; }
				set { _question = value; }
			}

			public string Answer
			{
				get { return _answer; }
				set { _answer = value; }
			}

			protected override void WriteFields(XmlWriter writer)
			{
				writer.WriteAttributeString("Question", Question);
				writer.WriteAttributeString("Answer", Answer);
				base.WriteFields(writer);
			}

			protected override void ReadFields(XmlReader reader)
			{
				// An absent Question or Answer attribute leaves the property null rather than
				// empty.
				Question = reader["Question"];
				Answer = reader["Answer"];
				base.ReadFields(reader);
			} 
		}
		#endregion ArticleQuestionAnswer
    }
    #endregion ArticleProperty

}
