/*
 * Wraps a catalog item as a vehicle, reading and writing each field as a named property of the
 * underlying item through the base class's typed getters and SetProperty. Plain fields map
 * one-to-one to property keys, which must match the stored names exactly, including their case.
 * Setting the mileage or the next maintenance mileage also updates a derived stored value,
 * MilleageBeforeNextTO. Documents, the model and tracker ids are stored as JSON strings and parsed
 * again on every read.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Spec.Classes;
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.Auto
{
    /// <summary>
    /// A vehicle: an item of catalog 12. Documents and the model are kept on the item as JSON. The
    /// product layer may use a subtype (Config.AutoType).
    /// </summary>
    public class AutoInfo : CoreValues
    {
        public AutoInfo(Item item) : base(item) { }

        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.Auto;

        public override string BaseObjectName => TitleSt;

        public string TitleSt => DBItem.Title;

        public string GosNumber
        {
            get { return GetStringPropertyValue("gosNumber"); }
            set { SetProperty("gosNumber", value); }
        }

        public decimal CurrentCost
        {
            // The key "CurrentCost" keeps its capitals, unlike "discount" and "gosNumber"; each
            // getter must use the same key as its setter.
            get { return GetDecimalPropertyValue("CurrentCost"); }
            set { SetProperty("CurrentCost", value); }
        }

        public decimal Discount
        {
            get { return GetDecimalPropertyValue("discount"); }
            set { SetProperty("discount", value); }
        }

        public bool DiscountApplyOnlyRentToday
        {
            get { return GetBoolPropertyValue("DiscountApplyOnlyRentToday"); }
            set { SetProperty("DiscountApplyOnlyRentToday", value); }
        }

        #region Milleage and fuel

        /// <summary>
        /// Current milleage; setting it also refreshes MilleageBeforeNextTO.
        /// </summary>
        public long Milleage
        {
            get { return GetLongPropertyValue("milleage"); }
            set
            {
                SetProperty("milleage", value);
                // Recomputes the remainder from the stored NextTOMilleage. For example, a next
                // mark of 60000 and a new milleage of 52000 store 8000, and a vehicle past its
                // mark gets a negative value.
                SetProperty("MilleageBeforeNextTO", NextTOMilleage - value);
            }
        }

        /// <summary>
        /// Milleage at which the next maintenance is due.
        /// </summary>
        public long NextTOMilleage
        {
            get { return GetLongPropertyValue("NextTOMilleage"); }
            set
            {
                SetProperty("NextTOMilleage", value);
                // This mirrors the Milleage setter, so the remainder stays consistent whichever of
                // the two is set last.
                SetProperty("MilleageBeforeNextTO", value - Milleage);
            }
        }

        /// <summary>
        /// This is read-only here, and in this class only the two setters above write it, so
        /// changing either source value by another route leaves it stale.
        /// </summary>
        public long MilleageBeforeNextTO => GetLongPropertyValue("MilleageBeforeNextTO");

        public double FuelCount
        {
            get { return GetDoublePropertyValue("FuelCount"); }
            set { SetProperty("FuelCount", value); }
        }

        public DateTime MilleageAndFuelCountUpdatingDateTime
        {
            get { return GetDateTimePropertyValue("MilleageAndFuelCountUpdatingDateTime"); }
            set { SetProperty("MilleageAndFuelCountUpdatingDateTime", value); }
        }

        #endregion

        #region Documents and model

        public Pts Pts
        {
            // Each read deserializes the stored string again, so edits to the returned object
            // reach the item only when it is assigned back; null is the fallback passed to
            // Deserialize.
            get { return GetStringPropertyValue("pts").Deserialize<Pts>(null); }
            // Null is stored as an empty string rather than as JSON null.
            set { SetProperty("pts", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public Sts Sts
        {
            get { return GetStringPropertyValue("sts").Deserialize<Sts>(null); }
            set { SetProperty("sts", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        /// <summary>
        /// The policy as stored; assigning it writes it back in the current form.
        /// </summary>
        public OSAGO OSAGO
        {
            get { return GetStringPropertyValue("OSAGO").Deserialize<OSAGO>(null); }
            set { SetProperty("OSAGO", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public KASKO KASKO
        {
            get { return GetStringPropertyValue("KASKO").Deserialize<KASKO>(null); }
            set { SetProperty("KASKO", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public ModificationInfo ModInfo
        {
            get { return GetStringPropertyValue("ModInfo").Deserialize<ModificationInfo>(null); }
            set { SetProperty("ModInfo", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        #endregion

        public string Attr1 { get { return GetStringPropertyValue("Attr1"); } set { SetProperty("Attr1", value); } }

        public string Attr2 { get { return GetStringPropertyValue("Attr2"); } set { SetProperty("Attr2", value); } }

        public string Attr3 { get { return GetStringPropertyValue("Attr3"); } set { SetProperty("Attr3", value); } }

        public string Attr4 { get { return GetStringPropertyValue("Attr4"); } set { SetProperty("Attr4", value); } }

        /// <summary>
        /// The vehicle's id at each tracking provider, kept on the item as JSON; empty when none
        /// is bound. Assign the changed map back to store it.
        /// </summary>
        public Dictionary<TpsEventProviders, string> TpsExternalIds
        {
            // The fallback is a new empty dictionary, not null, so callers may add entries
            // directly; each read returns a newly deserialized dictionary.
            get { return GetStringPropertyValue("TpsExternalIds").Deserialize(new Dictionary<TpsEventProviders, string>()); }
            set { SetProperty("TpsExternalIds", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }
    }
}
