/*
 * Represents a reference to one collateral record by its id, with title and VIN kept alongside for
 * display and comparison. Completeness, validity and emptiness all depend only on CollateralId
 * being positive. The value -1 is the unset marker that Clear, and so Remove, restores. The
 * referenced collateral object is loaded on demand by LoadCollateral and is excluded from JSON.
 * Field-group exchange and LoadData do no work for this type.
 */
using System;
using System.Data.SqlClient;
using OBBELOR.Libs;
using LANBEREX.Fields;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Events;
using System.Data;
using Newtonsoft.Json;

namespace DRADELIN.Base.Classes
{
    public class CollateralField : JsonObject
    {
        protected long _collateralId = -1;

        public override ObjectWarningState WarningState => ObjectWarningState.Normal;

        public long CollateralId
        {
            get { return _collateralId; }
            set
            {
                if (_collateralId != value)
                {
                    _collateralId = value;
                }
            }
        }

        public string VIN { get; set; }

        public string CollateralTitle { get; set; }

        /// <summary>
        /// Counts as complete once any id above zero is set; the title and VIN are not checked.
        /// </summary>
        public override bool IsFullyCompleted => _collateralId > 0;

        public override void Clear()
        {
            CollateralId = -1;
            CollateralTitle = "";
            VIN = "";
        }

        /// <summary>
        /// Equal only when id, title and VIN all match exactly; any other JsonObject type compares
        /// unequal.
        /// </summary>
        public override bool CompareTo(JsonObject other)
        {
            if (other is CollateralField otherObj)
            {
                return (CollateralId == otherObj.CollateralId) && (CollateralTitle == otherObj.CollateralTitle) && (VIN == otherObj.VIN);
            }

            return false;
        }

        /// <summary>
        /// Removal only resets this object in memory back to id -1 with empty title and VIN. The
        /// transaction is not used, and the method always returns true.
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            Clear();
            return true;
        }

        public override string ClassDescription => "Предмет залога";

        public override string ShortValue
        {
            get
            {
                string displayString = "";

                // Falls back to the configured empty placeholder when no title is set, so the
                // display is never an empty string.
                if (!string.IsNullOrEmpty(CollateralTitle))
                {
                    displayString = CollateralTitle;
                }
                else
                {
                    displayString = DRADELIN.Base.Config.EmptyDefaultString;
                }

                return displayString;
            }
        }

        /// <summary>
        /// Both 0 and negative ids count as empty; IsValid is the exact inverse of this test.
        /// </summary>
        public override bool IsEmpty { get { if (CollateralId <= 0) { return true; } return false; } }

        public override bool IsValid { get { if (CollateralId <= 0) { return false; } return true; } }

        /// <summary>
        /// Установка полей
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        {
        }

        /// <summary>
        /// Получение полей
        /// </summary>
        /// <returns></returns>
        public override FieldGroup GetFieldsValues()
        {
            return null;
        }

        /// <summary>
        /// предмет залога
        /// </summary>
        [JsonIgnore]
        public DRADELIN.Base.Collaterals.CollateralBase Collateral { get; set; }
        /// <summary>
        /// Does nothing unless the id is positive. The lookup runs through
        /// ExceptionsEater.TryCallDefault with an out error that is not read here. Collateral
        /// therefore changes only if GetById completes and assigns it, so callers should check it
        /// for null afterwards.
        /// </summary>
        public void LoadCollateral()
        {
            if (CollateralId > 0)
            {
                Exception errorMessage;
                DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(delegate ()
                {
                    Collateral = new DRADELIN.Base.Collaterals.Common.CollateralItemsFactory().GetById(CollateralId, null);
                }, out errorMessage);
            }
        }

        public override void LoadData(IDbTransaction tran)
        {
        }
    }
}
