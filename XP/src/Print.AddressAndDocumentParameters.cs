/*
 * Turns addresses and request parameters into data for print templates. AddTagsForAddress writes a
 * group of address tags into a shared dictionary, falling back to AddEmptyAddressTags when the
 * address is not validated. ParseDocumentParameters reads the request, loads the contract when the
 * id is positive and checks that the document type has a pack. It then works out the collateral
 * type and client legal status.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Classes;
using Address = DRADELIN.Base.Classes.Address;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;


public partial class Print
{

    /// <summary>
    /// Keys are tagName, then a suffix, then prefix: tagName "addr" and prefix "_1" give
    /// "addr_c_1". Dictionary.Add throws if a key already exists, so each tagName and prefix pair
    /// may be used only once per dictionary.
    /// </summary>
    public static void AddTagsForAddress(Address address, string tagName, string prefix, Dictionary<string, string> tags)
    {
        if (address != null && !address.IsEmpty)
        {
            tags.Add(tagName + prefix, address.DisplayAddress);

            if (address.ValidationStatus == Address.ValidationTypes.Warning
                || address.ValidationStatus == Address.ValidationTypes.Success)
            {
                // Country is always written, while the other parts are added only when non-empty.
                // For example, no postal code with country X, region R and city C gives "X, R, C".
                var _beginAddrTags = (!string.IsNullOrEmpty(address.postal_code) ? address.postal_code + ", " : "") +
                                     address.country +
                                     (!string.IsNullOrEmpty(address.RegiontWithType) ? ", " + address.RegiontWithType : "") +
                                     (!string.IsNullOrEmpty(address.CityWithTypeFull) ? ", " + address.CityWithTypeFull : "");

                string _to_h_Tags = _beginAddrTags +
                   (!string.IsNullOrEmpty(address.StreetWithType) ? ", " + address.StreetWithType : "") +
                   (!string.IsNullOrEmpty(address.HouseWithType) ? ", " + address.HouseWithType : "") +
                   (!string.IsNullOrEmpty(address.BlockWithType) ? ", " + address.BlockWithType : "");

                tags.Add(tagName + "_c" + prefix, _beginAddrTags);
                tags.Add(tagName + "_c_h" + prefix, _to_h_Tags);
                // The _okato and _rId keys are added only in this validated branch and not by
                // AddEmptyAddressTags, so templates may not find them for other addresses.
                tags.Add(tagName + "_okato" + prefix, address.OKATOCode);
                tags.Add(tagName + "_rId" + prefix, address.RegionId);

                tags.Add(tagName + "_city" + prefix, address.CityWithTypeFull);
                tags.Add(tagName + "_o" + prefix, address.region + " " + address.region_type_full);
                tags.Add(tagName + "_a" + prefix, address.area + " " + address.area_type_full);
                tags.Add(tagName + "_s" + prefix, address.street_type_full + " " + address.street);
                tags.Add(tagName + "_h" + prefix, address.house);
                tags.Add(tagName + "_b" + prefix, address.block);
                tags.Add(tagName + "_r" + prefix, address.flat);

            }
            else
            {
                AddEmptyAddressTags(tags, tagName, prefix);
            }
        }
        else
        {
            // The main tag is added here because AddEmptyAddressTags does not write it.
            tags.Add(tagName + prefix, "");
            AddEmptyAddressTags(tags, tagName, prefix);
        }
    }

    protected static void AddEmptyAddressTags(Dictionary<string, string> tags, string tagName, string prefix)
    {
        tags.Add(tagName + "_c" + prefix, "");
        tags.Add(tagName + "_c_h" + prefix, "");
        tags.Add(tagName + "_city" + prefix, "");
        tags.Add(tagName + "_o" + prefix, "");
        tags.Add(tagName + "_s" + prefix, "");
        tags.Add(tagName + "_h" + prefix, "");
        tags.Add(tagName + "_b" + prefix, "");
        tags.Add(tagName + "_r" + prefix, "");
        tags.Add(tagName + "_a" + prefix, "");
    }

    public static void ParseDocumentParameters(HttpRequest request, out long documentType, out RennoLio.Dogovor.DogovorInfo di, out DRADELIN.Base.Collaterals.CollateralTypes collateralType, out ClientLegalStatusTypes legalType)
    {
        di = null;
        // A missing docType converts to 0, and a non-numeric one throws FormatException.
        documentType = Convert.ToInt64(request["docType"]);
        collateralType = CollateralTypes.None;
        legalType = ClientLegalStatusTypes.None;

        long id = 0;
        // If id does not parse, the method returns with every out value at its default and skips
        // the pack check below.
        if (!Int64.TryParse(request["id"], out id))
            return;

        Item dogovor_no_session = null;

        if (id > 0)
        {
            dogovor_no_session = new Item(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, DRADELIN.Base.Dogovors.ContractItemsFactory.TableIdConst, id);
            dogovor_no_session.Select(LoadingType.Полный);
            di = new RennoLio.Dogovor.DogovorInfo(dogovor_no_session);

            if (di.State == DogovorState.AdditionalDogovor && di.MasterContractId > 0 && di.MasterContract != null)
            {
                // The state enum is cast to int and then to long, so the alias property holds a
                // long rather than the enum.
                di.DBItem.AliasProperties["MasterContractState"].ObjectValue = (long)(int)di.MasterContract.State;
                di.DBItem.AliasProperties["ФактическаяДатаЗакрытия"].ObjectValue = di.FactClosedDate;
            }
        }

        DocumentsPack pack = DRADELIN.Base.Documents.DocumentsFactory.GetDocumentPackByDocumentType(documentType);

        // This check is reached for any parsable id, including zero or negative ones where no
        // contract is loaded.
        if (pack == null)
            throw new Exception("пакет документов для кода " + documentType + " не найден");

        if (di != null && !String.IsNullOrEmpty(pack.Alias))
        {
            // The collateral type is set only when a contract is loaded and the pack has an alias.
            CollateralBase cb = di.GetMainCollateral(null);
            if (cb != null)
                collateralType = cb.CollateralType;
        }

        int clientLegalType = DRADELIN.Base.Utils.CommonTools.GetInt(request["clientLegalType"], false);
        // A non-negative request value takes priority, and a negative one falls back to the loaded
        // client's status if there is one.
        if (clientLegalType >= 0)
        {
            legalType = (ClientLegalStatusTypes)clientLegalType;
        }
        else
        {
            if (di != null && di.Client != null)
                legalType = di.Client.ClientLegalStatus;
        }
    }

}
