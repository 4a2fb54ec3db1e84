/*
 * Wraps one stored item as a GPS provider account record: each property reads and writes a fixed
 * string alias slot of that item directly, with no local copy, so a change through a setter is a
 * change to the item itself.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;

namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Учётная запись GPS провайдера (элемент группы provider_cfgs): наименование провайдера и
    /// данные для входа в его сервис.
    /// </summary>
    public class ProviderConfigItem : CoreValues
    {
        public ProviderConfigItem(Item item) : base(item)
        {
        }

        /// <summary>
        /// Наименование провайдера, по нему Config выбирает сервис
        /// </summary>
        public string Name
        {
            // Slots strValue0 to strValue4 hold name, login, password, token and secret in that
            // order; moving a slot index here makes the property read other stored data.
            get { return _item.AliasProperties["strValue0"].StringValue; }
            // Null assigned through any setter is stored as an empty string.
            set { _item.AliasProperties["strValue0"].StringValue = value ?? string.Empty; }
        }

        public string Login
        {
            get { return _item.AliasProperties["strValue1"].StringValue; }
            set { _item.AliasProperties["strValue1"].StringValue = value ?? string.Empty; }
        }

        public string Password
        {
            get { return _item.AliasProperties["strValue2"].StringValue; }
            set { _item.AliasProperties["strValue2"].StringValue = value ?? string.Empty; }
        }

        public string ApiToken
        {
            get { return _item.AliasProperties["strValue3"].StringValue; }
            set { _item.AliasProperties["strValue3"].StringValue = value ?? string.Empty; }
        }

        public string ApiSecret
        {
            get { return _item.AliasProperties["strValue4"].StringValue; }
            set { _item.AliasProperties["strValue4"].StringValue = value ?? string.Empty; }
        }
    }
}
