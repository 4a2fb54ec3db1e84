/*
 * Flattens a PromoCodeItem into settable properties; a null item is replaced by an empty
 * PromoCodeItem, so the defaults come from that object.
 */
using System;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Money.PromoCode
{
    public class PromoCodeItemProxy
    {
        public PromoCodeItemProxy(PromoCodeItem promo)
        {
            if (promo == null)
                promo = new PromoCodeItem(null);

            ID = promo.ItemID;
            PromoString = promo.PromoString;
            Description = promo.Description;

            PromoCodeType = promo.PromoCodeType;
            Target = promo.Target;
            Value = promo.Value;
            ValidTo = promo.ValidTo;
        }

        public long ID { get; set; }

        /// <summary>
        /// A negative ID marks an item that has not been saved yet.
        /// </summary>
        public bool IsNewItem => ID < 0;

        public string PromoString { get; set; }

        public string Description { get; set; }

        public PromoCodeType PromoCodeType { get; set; }

        public long Target { get; set; }

        public double Value { get; set; }

        public DateTime ValidTo { get; set; }

        public bool IsValidIndefinitely => ValidTo == OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// A code with no expiry, or one whose ValidTo is today or later, is active; for example,
        /// ValidTo equal to DateTime.Today still counts as active.
        /// </summary>
        public bool IsActive()
        {
            return IsValidIndefinitely || ValidTo >= DateTime.Today;
        }
    }
}
