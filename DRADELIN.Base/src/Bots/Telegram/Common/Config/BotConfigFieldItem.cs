/*
 * Wraps a catalog item as a bot message field. Tag, Value and Description map to the string alias
 * properties strValue0 to strValue2, and IsEnable maps to boolValue0. The string setters store an
 * empty string for null.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.ComponentModel;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Bots.Telegram.Common.Config
{
	/// <summary>
	/// Элемент настройки поля для сообщения бота.
	/// </summary>
	public class BotConfigFieldItem : CoreValues
	{
		public BotConfigFieldItem(Item item) : base(item)
		{
		
		}

		public string Tag
		{
			get
			{
				return this._item.AliasProperties["strValue0"].StringValue;
			}
			set
			{
				this._item.AliasProperties["strValue0"].StringValue = value ?? string.Empty;
			}
		}

		public string Value
		{
			get
			{
				return this._item.AliasProperties["strValue1"].StringValue;
			}
			set
			{
				this._item.AliasProperties["strValue1"].StringValue = value ?? string.Empty;
			}
		}

		public string Description
		{
			get
			{
				return this._item.AliasProperties["strValue2"].StringValue;
			}
			set
			{
				this._item.AliasProperties["strValue2"].StringValue = value ?? string.Empty;
			}
		}

		public bool IsEnable
		{
			get { return GetBoolPropertyValue("boolValue0"); }
			set { SetProperty("boolValue0", value); }
		}

		public string SearchPattern
		{
			// Joins the lowercased parts with no separator, e.g. Tag "Hi", Value "X" and
			// Description "Y" give "hixy".
			get { return Tag.ToLower() + Value.ToLower() + Description.ToLower(); }
		}

		public override string ToString() 
		{ 
			return Value; 
		}
	}
}
