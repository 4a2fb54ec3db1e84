/*
 * Keeps a property whose value is a set of tag items linked to the holder, and mirrors that set as
 * a title string joined by ", " in _tagStr. Assigning the string through TypedValue or StringValue
 * calls SetTags. SetTags unlinks everything, then asks ParseTags for the matching tag items,
 * creating any that are missing, and relinks them. LinkItems then rebuilds _tagStr through
 * RebuildTagString. Options such as the tag group, secondary mode and display mode are stored as
 * keys inside AdditionalInfo. BeforeUpdate and BeforeDelete run SQL that renames or strips a tag
 * title inside another tag property's stored strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
	/// <summary>
	/// Представляет св-во - набор тегов.
	/// Теги хранятся:
	/// 1. в виде строки, разделенные запятыми, с пробелом после запятой, с учетом регистра.
	/// 2. в БД в виде записей в таблице текущего каталога, привязанной связью к тегам каталога Tag.
	/// </summary>
	[Serializable]
	[ClassMap("Properties_{CatalogId}")]
	public class TagProperty : LinkCollectionProperty, ILikable
	{
		/// <summary>
		/// Persisted form of the tag set, for example "red, blue"; it is empty when nothing is
		/// linked.
		/// </summary>
		[PropertyValue]
		private string _tagStr = "";

		#region constructors
		public TagProperty () : base ()
		{
			// Every short constructor passes the default "0" and the TagProperty type tag to Init.
			Init("0", PropertyType.TagProperty);
		}
		public TagProperty (ContentLanguage currentLanguage, long defaultCatalog, DbItems entitytype) : base (currentLanguage, defaultCatalog, entitytype)
		{
			Init("0", PropertyType.TagProperty);
		}
		public TagProperty (ContentLanguage currentLanguage, long catalogId, long defaultCatalog, DbItems entitytype) : base (currentLanguage, catalogId, defaultCatalog, entitytype)
		{
			Init("0", PropertyType.TagProperty);
		}
		public TagProperty (ContentLanguage currentLanguage, long catalogId, long id) : base (currentLanguage, catalogId, id)
		{
			Init("0", PropertyType.TagProperty);
		}
		public TagProperty(long id, string title, string description, string metaTitle, string metaDescription,
			string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId,
			long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group,
			bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired,
			bool isUnique, bool isSystem) 
			: base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification,
			owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId,
			additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
		{
		}
		#endregion

		public override object Clone ()
		{
			// Both users and the group are passed as null, so the copy keeps only their ids.
			// Linked items are not among the constructor arguments.
			return new TagProperty (_ID, _title.Clone ().ToString (), _description.Clone ().ToString (),
				_metaTitle.Clone ().ToString (),
				_metaDescription.Clone ().ToString (),
				_metaKeywords.Clone ().ToString (),
				_creationDate, _currentLanguage, null,
				_lastChangeAuthorId,
				_lastModification, null, _ownerId,
				_sortIndex, _metaStatus,
				_catalogId,
				_propertiesGroupId, _ptype,
				_value,
				null, //group
				_isGlobal, _isLingual, _isMain,
				_isGroup, _holderId, _additionalInfo,
				_systemDefaultValue,
				_alias,
				_isRequired,
				_isUnique, _isSystem);
		}

		[PropertyMap (Ignore = true)]
		public string TypedValue {
			get {
				return _tagStr;
			}
			set {
				var res = value;
				// SetTags runs without a transaction here. The stored string is then rebuilt from
				// LinkedItems, so it can differ from the input. For example, "Red" matching an
				// existing item titled "red" is stored as "red", and an item with a non-empty
				// Description contributes its Description instead of its Title.
				SetTags (res, null);
				var tagStrSb = new StringBuilder ();
				foreach (var item in LinkedItems.Values) {
					if (string.IsNullOrEmpty (item.Description))
						tagStrSb.AppendFormat ("{0}, ", item.Title.Trim ());
					else
						tagStrSb.AppendFormat ("{0}, ", item.Description.Trim ());
				}

				if (tagStrSb.Length > 0) {
					// Removes the trailing ", " left by the loop; an empty link set gives "".
					tagStrSb.Remove (tagStrSb.Length - 2, 2);
				}

				if (_tagStr != tagStrSb.ToString ()) {
					IsChanged = true;
				}

				_tagStr = tagStrSb.ToString ();
			}
		}

		[PropertyMap (Ignore = true)]
		public override object ObjectValue {
			get {
				return _tagStr;
			}
			set {
				// Values that are not strings are ignored. Unlike TypedValue, this setter changes
				// only the string and leaves the tag links as they are.
				if (value is string) {
					if (_tagStr != (string)value) {
						IsChanged = true;
					}
					_tagStr = (string)value;
				}
			}
		}

		[PropertyMap (Ignore = true)]
		public override string StringValue {
			get {
				return _tagStr;
			}
			set {
				// The value is routed through TypedValue, which relinks the tags and sets
				// IsChanged again by comparing its own normalized result.
				if (TypedValue != value)
					IsChanged = true;

				TypedValue = value;
			}
		}

		/// <summary>
		/// taggroupid, это в аддинфо
		/// -1: будет создан новыый каталог в теггроупс default=-1
		///  0: в корне, в теггроупс default=0
		///  номер группы: в указанной группе, в теггроупс user catalog
		/// </summary>
		[PropertyMap (Ignore = true)]
		public long TagGroupId {
			get {
				long res = 0;
				// A missing or non-numeric "taggroupid" key yields 0, which means the root group.
				if (long.TryParse (GetAddInfoValue ("taggroupid"), out res))
					return res;
				else
					return 0;

			}
			set {
				// The whole AdditionalInfo string is replaced by the combined result for this key.
				AdditionalInfo = CombineAddInfo ("taggroupid", value.ToString ());
			}
		}

		[PropertyMap (Ignore = true)]
		public override long DefaultCatalogId {
			get {
				// A configured id of zero or less falls back to the global tag catalog, so tags
				// are looked up and created in Tag.CatalogId unless another catalog is set.
				if (base.DefaultCatalogId <= 0) {
					return Tag.CatalogId;
				} else {
					return base.DefaultCatalogId;
				}
			}
			set {
				base.DefaultCatalogId = value;
			}
		}

		#region linking populating methods

		public bool SetTags (string tags, IDbTransaction tran)
		{
			var Ok = true;
			if (CatalogId == Tag.CatalogId) {
				// Из панели администрирования нельзя привязывать теги к каталогу тегов
				// но хелпер в объекте имитирует эту привязку, так что не надо создавать тегов в товарах для товаров
				return true;
			}

			// The comparison ignores case, so changing "Red" to "red" does nothing.
			// RebuildTagLinks appends a space to force a mismatch.
			if (tags.ToLower () != _tagStr.ToLower ()) {
				if (tran == null) {
					// Links are replaced as a whole set, not diffed. An empty tags string leaves
					// no links and returns true.
					UnLinkAll (true, true, true);

					if (!string.IsNullOrEmpty (tags)) {
						// LinkItems returns false when ParseTags yields null. That happens when
						// splitting leaves no entries, as with ",,".
						Ok = LinkItems (ParseTags (tags, tran));
					}
				} else {
					UnLinkAll (true, true, true, tran);

					if (!string.IsNullOrEmpty (tags)) {
						Ok = LinkItems (ParseTags (tags, tran), tran);
					}
				}
			}
			return Ok;
		}

		public bool RebuildTagLinks (IDbTransaction tran)
		{
			if (TypedValue == "") {
				return true;
			} else {
				// The trailing space bypasses the equality check in SetTags. Parsing trims it off
				// again, so the tag names are unchanged.
				return SetTags (TypedValue + " ", tran);
			}
		}

		internal override void BeforeUpdate (IDbTransaction tran)
		{
			// This runs only when the holder is itself a tag: either it lives in the tag catalog,
			// or this property is secondary and the holder is an Item. The stored row is reloaded
			// to get the old title, and if the title did not change, nothing is rewritten.
			if (Holder.CatalogId == Tag.CatalogId || (IsSecondary && Holder is Item)) {
				var itm = new Item (BaseInfo.ConfigSettings.DefaultLanguage, Holder.CatalogId, Holder.ID);
				itm.Select (tran);
				if (itm.Title == Holder.Title) {
					base.BeforeUpdate (tran);
					return;
				}

				TagProperty pr = null;
				try {
					// Any failure to load the target property is swallowed. pr stays null, the
					// rename is skipped, and the update still proceeds.
					pr = (TagProperty)(Property.GetPropertyObject (CurrentLanguage, DefaultCatalogId, DefaultPropertyId));
				} catch {
				}
				if (pr != null) {
					ReplaceAllTags (pr, itm.Title, Holder.Title, tran);
				}
			}
			base.BeforeUpdate (tran);
		}


		internal override void BeforeDelete (IDbTransaction tran)
		{
			if (Holder.CatalogId == Tag.CatalogId || (IsSecondary && Holder is Item)) {
				// The tag built from the holder supplies the title that is stripped from the
				// target property's strings.
				var tag = new Tag (Holder as Item);
				TagProperty pr = null;
				try {
					pr = (TagProperty)(Property.GetPropertyObject (CurrentLanguage, DefaultCatalogId, DefaultPropertyId));
				} catch {
				}
				if (pr != null) {
					RemoveAllTags (pr, tag.Title, tran);
				}
			}
			base.BeforeDelete (tran);
		}

		/// <summary>
		/// Builds one UPDATE statement that rewrites bef to avt in a tag string column. For a
		/// global property, it updates the Property_{language}_{id} column in the Items_ or Groups_
		/// table for every row. Otherwise it updates StringData in ItemData_ for the given property
		/// id and this object's language.
		/// </summary>
		public void ReplaceAllTags (TagProperty property, string bef, string avt, IDbTransaction tran)
		{
			var sb = new StringBuilder ();
			var part1 = "";
			var part3 = "";

			string colname = null;

			if (property.IsGlobal) {
				// global property's column is Property_{LanguageId}_{PropertyId}
				colname = string.Format ("Property_{0}_{1}", property.IsLingual ? property.CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, property.ID);
				part1 = string.Format (" update {0}_{1} ", property.IsGroup ? "Groups" : "Items", property.CatalogId);
			} else {
				colname = "StringData";
				part1 = string.Format (" update ItemData_{0} ", property.CatalogId);
				part3 = string.Format (" where PropertyId = {0} and languageId = {1} ", property.ID, CurrentLanguage.ID);
			}

			// Normalizes separators first: every comma gets a space, then the resulting ",  " is
			// collapsed. For example, "a,b, c" becomes "a, b,  c" and then "a, b, c".
			var norm = string.Format ("replace(replace({0}, ',', ', '), ',  ', ', ')", colname);
			// A single tag is replaced only on an exact match. A list is checked for bef at the
			// start ("bef,"), then at the end (", bef"), then in the middle (", bef,"), and only
			// the first case that matches applies. For example, "red, blue, green" with bef "blue"
			// and avt "navy" becomes "red, navy, green". Rows with no match still get the
			// normalized spacing written back.
			var part2 = string.Format (@"  
                set {3} =             
                case when CHARINDEX(',', {0}, 0) = 0 then 
	                case when {0} = {1} then {2} else {0} end	
                else
	                case 
		                when {0} like {1} + ',%' then STUFF({0}, 1, len({1}), {2})
		                when {0} like '%, ' + {1} then STUFF({0}, LEN({0}) - len({1}) + 1, len({1}), {2})
		                when {0} like '%, ' + {1} + ',%' then REPLACE({0}, ', ' + {1} + ',', ', ' + {2} + ',') 
		                else {0}
	                end
                end ", norm, "@bef", "@avt", colname);

			sb.Append (part1).Append (part2).Append (part3);
			// The old and new titles go in as parameters; only column and table names are
			// formatted into the text.
			var cmd = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand (sb.ToString (), tran);
			var p1 = cmd.CreateParameter ();
			p1.ParameterName = "@bef";
			p1.Value = bef;
			cmd.Parameters.Add (p1);

			var p2 = cmd.CreateParameter ();
			p2.ParameterName = "@avt";
			p2.Value = avt;
			cmd.Parameters.Add (p2);

			cmd.ExecuteNonQuery ();
		}


		public void RemoveAllTags (TagProperty property, string tag, IDbTransaction tran)
		{
			// Strips one tag title from a tag string column, choosing the same table, column and
			// filter as ReplaceAllTags.
			var sb = new StringBuilder ();
			var part1 = "";
			var part3 = "";

			string colname = null;

			if (property.IsGlobal) {
				// global property's column is Property_{LanguageId}_{PropertyId}
				colname = string.Format ("Property_{0}_{1}", property.IsLingual ? property.CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, property.ID);
				part1 = string.Format (" update {0}_{1} ", property.IsGroup ? "Groups" : "Items", property.CatalogId);
			} else {
				colname = "StringData";
				part1 = string.Format (" update ItemData_{0} ", property.CatalogId);
				part3 = string.Format (" where PropertyId = {0} and languageId = {1} ", property.ID, CurrentLanguage.ID);
			}

			var norm = string.Format ("replace(replace({0}, ',', ', '), ',  ', ', ')", colname);
			// Each case deletes the tag together with its separator. Removing "green" from "red,
			// blue, green" (LEN 16) stuffs 7 characters from position 10 and gives "red, blue".
			// Removing "red" deletes "red, " and gives "blue, green". Removing "blue" from the
			// middle replaces ", blue," with "," and gives "red, green". A lone matching tag
			// becomes "".
			var part2 = string.Format (@"  
                set {2} =             
                case when CHARINDEX(',', {0}, 0) = 0 then 
	                case when {0} = {1} then '' else {0} end	
                else
	                case 
		                when {0} like {1} + ',%' then STUFF({0}, 1, len({1}) + 2, '')
		                when {0} like '%, ' + {1} then STUFF({0}, LEN({0}) - len({1}) - 1, len({1}) + 2, '')
		                when {0} like '%, ' + {1} + ',%' then REPLACE({0}, ', ' + {1} + ',', ',') 
		                else {0}
	                end
                end ", norm, "@tag", colname);

			sb.Append (part1).Append (part2).Append (part3);
			var cmd = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand (sb.ToString (), tran);
			var p1 = cmd.CreateParameter ();
			p1.ParameterName = "@tag";
			p1.Value = tag;
			cmd.Parameters.Add (p1);

			cmd.ExecuteNonQuery ();
		}
		#endregion

		#region  связи

		public override bool LinkItems (System.Collections.Generic.Dictionary<long, Item> items, IDbTransaction tran)
		{
			// Null input returns false without linking. Otherwise the base result is ignored and
			// true is returned once the string has been rebuilt.
			if (items == null)
				return false;

			base.LinkItems (items, tran);

			RebuildTagString (tran);

			return true;
		}

		protected override bool _linkItem (Item it, CurrentLink link, IDbTransaction tran)
		{
			return base._linkItem (it, link, tran);
		}

		public void RebuildTagString (IDbTransaction tran)
		{
			var strs = new StringBuilder ();
			// Links are loaded lazily. The holder status is Active when the default catalog is the
			// tag catalog, and the holder's own status otherwise.
			if (_linkedItems == null) {
				var hstatus = HolderStatus.Active;
				if (DefaultCatalogId != Tag.CatalogId) {
					hstatus = Holder.Status;
				}
				_linkedItems = Item.GetLinkedItems (CurrentLanguage, this, hstatus, LinkedLoadingType, tran);
			}

			foreach (var i in LinkedItems.Values) {
				// Titles alone are used here, whereas the TypedValue setter prefers Descriptions
				// and overwrites this string after SetTags returns.
				strs.AppendFormat ("{0}, ", i.Title);
			}
			if (strs.Length > 0) {
				strs.Remove (strs.Length - 2, 2);
			}
			if (_tagStr != strs.ToString ()) {
				IsChanged = true;
			}
			_tagStr = strs.ToString ();
		}
		/// <summary>
		/// Заменить тайтлы тегов (через запятую) на ID
		/// </summary>
		/// <param name="titles">Строка с тайтлами</param>
		/// <returns>Строка с идентификаторами</returns>
		public string ConvertTitlesToIds (string titles)
		{
			string Ret = "";
			try {
				var strsids = new StringBuilder ();
				// Each name is trimmed and its quotes are doubled, giving an IN list such as
				// "'red', 'blue'". The matching items' ids are joined with bare commas, in the
				// order GetItems returns them, not the input order.
				var strs = titles.Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				var strNames = new StringBuilder ();
				foreach (var s in strs) {
					strNames.AppendFormat ("'{0}', ", s.TrimEnd ().TrimStart ().Replace ("'", "''"));
				}
				if (strNames.Length > 0) {
					strNames.Remove (strNames.Length - 2, 2);
					var fm = new FilterManager (BaseInfo.ConfigSettings.DefaultLanguage, DefaultCatalogId);
					fm.Conditions.Add (new SearchCondition (DbItemField.Title, SearchSign.In, LogicOperators.AND,
						strNames.ToString ()));
					var args = new LoadingArguments (DefaultCatalogId);

					if (DefaultCatalogId != Tag.CatalogId) {
						args.holderStatus = Holder.Status;
					}

					args.filterManager = fm;
					args.loadingType = LoadingType.None;

					// The lookup is narrowed to TagGroupId only when the tags are not shown as a
					// link collection.
					if (!VisualizeAsLinkCollection) {
						args.groupId = TagGroupId;
					}

					var items = Item.GetItems (args);

					if (items != null) {
						foreach (var it in items.Values) {
							strsids.Append (it.ID);
							strsids.Append (",");
						}
					}
				}
				if (strsids.Length > 0) {
					strsids.Remove (strsids.Length - 1, 1);
				}
				Ret = strsids.ToString ();
			} catch {
				Ret = "";
			}
			return Ret;
		}
		/// <summary>
		/// Заменить в строке идентификаторов на тайтлы, через запятую и пробел
		/// </summary>
		/// <param name="idsString">Строка с идентификаторами</param>
		/// <returns>Строка с тайтлами</returns>
		public string ConvertIdsToTitles (string idsString)
		{
			var ret = "";
			// An empty string skips the query. The ids text goes straight into the IN condition,
			// and items of any holder status are loaded in the current language, with titles
			// joined by ", ". Any failure yields "".
			if (idsString != "") {
				try {
					var tagTitles = new StringBuilder ();
					var loader = new LoadingArguments (DefaultCatalogId);

					loader.holderStatus = HolderStatus.All;
					loader.loadingType = LoadingType.None;
					loader.currentLanguage = CurrentLanguage;

					loader.filterManager.Conditions.Add (new SearchCondition (DbItemField.ID, SearchSign.In, LogicOperators.AND, idsString));
					var items = Item.GetItems (loader);
					foreach (var it in items.Values) {
						tagTitles.AppendFormat ("{0}, ", it.Title);
					}
					if (tagTitles.Length > 0) {
						tagTitles = tagTitles.Remove (tagTitles.Length - 2, 2);
					}

					ret = tagTitles.ToString ();
				} catch {
					ret = "";
				}
			}
			return ret;
		}

		/// <summary>
		/// Получить из строки с тегами набор тегов, и создать недостающие
		/// </summary>
		/// <param name="tags">Строка с тегами</param>
		/// <returns></returns>
		protected Dictionary<long, Item> ParseTags (string tags, IDbTransaction tran)
		{
			// Returns an empty dictionary for "" and null when splitting leaves no entries.
			// Otherwise it returns the found items plus any newly inserted ones, keyed by ID.
			var catalogId = DefaultCatalogId;
			if (tags == "") {
				return new Dictionary<long, Item> ();
			}

			var strs = tags.Split (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			var strNames = new StringBuilder ();
			foreach (var s in strs) {
				strNames.AppendFormat ("'{0}', ", s.TrimEnd ().TrimStart ().Replace ("'", "''"));
			}
			if (strNames.Length > 0) {
				strNames.Remove (strNames.Length - 2, 2);
				var fm = new FilterManager (BaseInfo.ConfigSettings.DefaultLanguage, catalogId);
				fm.Conditions.Add (new SearchCondition (DbItemField.Title, SearchSign.In, LogicOperators.AND,
					strNames.ToString ()));
				var args = new LoadingArguments (catalogId);

				if (catalogId != Tag.CatalogId) {
					args.holderStatus = Holder.Status;
				}

				args.filterManager = fm;
				args.transaction = tran;
				args.groupId = TagGroupId;

				var items = Item.GetItems (args);

				foreach (var sname in strs) {
					var shouldAdd = true;
					if (items != null) {
						foreach (var item in items.Values) {
							// Matching ignores case, so "Red" reuses an existing "red".
							if (string.Compare (item.Title, sname.TrimEnd ().TrimStart (), true) == 0) {
								shouldAdd = false;
							}
						}
						// New items are created only when GetItems returned a dictionary. Each new
						// item goes into TagGroupId, with a negative group mapped to root 0, and
						// gets Revision status outside the tag catalog.
						if (shouldAdd) {
							var newItem = new Item (BaseInfo.ConfigSettings.DefaultLanguage, catalogId);
							newItem.Title = sname.TrimEnd ().TrimStart ();
							if (catalogId != Tag.CatalogId) {
								newItem.Status = HolderStatus.Revision;
							}

							newItem.GroupId = TagGroupId < 0 ? 0 : TagGroupId;

							if (tran == null) {
								newItem.InsertIdentity ();
								newItem.Select ();
							} else {
								newItem.InsertIdentity (tran);
								newItem.Select (tran);
							}
							if (items != null) {
								// Adding the new item here prevents duplicates in the input. With
								// "red, red" and no existing "red", the second "red" finds the
								// first one in items and is not inserted again.
								items.Add (newItem.ID, newItem);
							}
						}
					}
				}
				return items;
			}
			return null;
		}
		#endregion




		public static TagProperty ConvertStringToTags (long catalogId, long strPrpId, long taggroup, IDbTransaction tran)
		{
			// Migrates a string property to a new tag property. With taggroup -1, a tag group
			// named "{catalog title} {property title}" is created first. The property flags are
			// copied, the tag property is created, and then each item that has both properties and
			// a non-empty string gets its tags set from that string, its tag string rebuilt and
			// the item updated.
			var strCatalog = new Catalog (BaseInfo.ConfigSettings.DefaultLanguage, catalogId);
			strCatalog.Select (tran);

			// This cast throws if the given id is not a StringProperty.
			var strPrp = (StringProperty)Property.GetPropertyObject (BaseInfo.ConfigSettings.DefaultLanguage, catalogId, strPrpId);

			if (taggroup == -1)
				Tag.AddTagGroup (strCatalog.Title + " " + strPrp.Title, tran);

			var t = new TagProperty ();
			t.CurrentLanguage = strPrp.CurrentLanguage;
			t.Title = strPrp.Title;
			t.Description = strPrp.Description;
			t.CatalogId = strPrp.CatalogId;
			t.IsGlobal = strPrp.IsGlobal;
			t.IsGroup = strPrp.IsGroup;
			t.IsLingual = strPrp.IsLingual;
			t.IsMain = strPrp.IsMain;
			t.IsRequired = strPrp.IsRequired;
			t.IsSystem = strPrp.IsSystem;
			t.IsUnique = strPrp.IsUnique;
			t.OwnerId = strPrp.OwnerId;
			t.PropertiesGroupId = strPrp.PropertiesGroupId;
			t.TagGroupId = taggroup;
			Tag.CreateTagsProperty (t, tran);

			var items = Item.GetItems (BaseInfo.ConfigSettings.DefaultLanguage, strPrp.CatalogId, -1, HolderStatus.All, LoadingType.LocalProperties, tran);
			foreach (var it in items.Values) {
				if (it.Properties.ContainsKey (strPrp.ID) && it.Properties.ContainsKey (t.ID) && !string.IsNullOrEmpty (it.Properties[strPrp.ID].StringValue)) {
					var p = it.Properties[t.ID] as TagProperty;
					p.SetTags (it.Properties[strPrp.ID].StringValue, tran);
					p.RebuildTagString (tran);
					it.Update (tran);
				}
			}

			return t;
		}

		#region special


		/// <summary>
		/// Если значение 1, то раздел тегов в приложении будет виден
		/// как выбор одного элемента из списка LinkCollection
		/// если иное значение, то как поле ввода TagString
		/// в общем справочнике, возможность просмотра тегов, как линкколлекшн. не валидирует
		/// </summary>
		[PropertyMap (Ignore = true)]
		public bool VisualizeAsLinkCollection {
			get {
				int res = 0;
				// Only a key value that parses to exactly 1 gives true; a missing or any other
				// value gives false.
				if (int.TryParse (GetAddInfoValue ("visAsLC"), out res) && res == 1)
					return true;
				else
					return false;
			}
			set {
				AdditionalInfo = CombineAddInfo ("visAsLC", value ? "1" : "0");
			}
		}


		[PropertyMap (Ignore = true)]
		public bool IsSecondary {
			get {
				int res = 0;
				// Read the same way as VisualizeAsLinkCollection: only "1" means secondary.
				// BeforeUpdate and BeforeDelete check this flag.
				if (int.TryParse (GetAddInfoValue ("issecondary"), out res) && res == 1)
					return true;
				else
					return false;
			}
			set {
				AdditionalInfo = CombineAddInfo ("issecondary", value ? "1" : "0");
			}
		}

		public override string _systemColumnType {
			// Uses the same column rule as a string property: a global property has its own
			// varchar(8000) column, and any other uses StringData.
			get {
				if (IsGlobal) {
					return "varchar(8000)";
				} else {
					return "StringData";
				}
			}
			set {

			}
		}
		#endregion

		[PropertyMap (Ignore = true)]
		public override long CurrentCatalog {
			get {
				// Reports the catalog the tags come from, which is the tag catalog when no other
				// default is configured.
				return DefaultCatalogId;
			}
		}
	}
}
