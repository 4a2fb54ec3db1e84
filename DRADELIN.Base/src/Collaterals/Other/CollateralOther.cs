/*
 * Describes a collateral item of type Other. Its FixRedundancy names it from Aspect and
 * Specification joined by a comma, skipping empty parts, copies that name into MainField2 and
 * blanks the rest.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals.Common;

namespace DRADELIN.Base.Collaterals.Other
{
    public class CollateralOther : CollateralProxy<CollateralOtherData>
    {
        public CollateralOther()
        {
            CollateralType = CollateralTypes.Other;
        }

        public override string ContractNumberProperty => "";

        public CollateralOther(CollateralBase clone)
             : base(clone)
        {
        }

        public override void FixRedundancy()
        {
            base.FixRedundancy();

            var data = ConcreteData;
            // Example: Aspect "Bike" with an empty Specification gives "Bike"; an empty Aspect
            // with "red" gives "red"; both filled give "Bike, red".
            Name = data?.Aspect ?? "";
            if (!string.IsNullOrEmpty(data?.Specification))
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    Name += ", " + data?.Specification;
                }
                else
                {
                    Name = data?.Specification;
                }
            }

            MainField1 = "";
            MainField2 = Name;
            MainField3 = "";
            MainField4 = "";
            MainField5 = 0;
        }
    }

    public class CollateralOtherData
    {
        [JsonProperty("Aspect")]
        public string Aspect { get; set; } = "";
        [JsonProperty("Specification")]
        public string Specification { get; set; } = "";
    }
}
