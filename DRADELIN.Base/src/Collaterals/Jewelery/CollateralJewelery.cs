/*
 * Describes a jewelry collateral item, and in FixRedundancy builds its display name from the
 * JSON-mapped data, starting with the jewelry type and adding metal details. Only Name goes into
 * MainField2; the other main fields are blanked or zeroed, and the contract number property is
 * always empty.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals.Common;

namespace DRADELIN.Base.Collaterals.Jewelery
{
    public class CollateralJewelery : CollateralProxy<CollateralJeweleryData>
    {
        public CollateralJewelery()
        {
            CollateralType = CollateralTypes.Jewelery;
        }

        public override string ContractNumberProperty => "";

        public CollateralJewelery(CollateralBase clone)
             : base(clone)
        {
        }

        public override void FixRedundancy()
        {
            base.FixRedundancy();

            var data = ConcreteData;
            Name = data?.JeweleryType ?? "";
            if (!string.IsNullOrEmpty(data?.Metal))
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    Name += ", " + data?.Metal;
                }
                else
                {
                    Name = data?.Metal;
                }
                // Probe and weight are appended only inside the Metal branch, so without a metal
                // they are dropped. E.g. type "Ring", metal "Gold", probe "585" and weight 3.5
                // give "Ring, Gold, 585, 3.5 гр.".
                if (!string.IsNullOrEmpty(data?.MetalProbe))
                {
                    Name += ", " + data?.MetalProbe;
                }
                // With null data, the lifted comparison is false. The weight is printed by
                // decimal's culture-dependent ToString.
                if (data?.MetalWeight > 0)
                {
                    Name += ", " + data?.MetalWeight + " гр.";
                }
            }

            MainField1 = "";
            MainField2 = Name;
            MainField3 = "";
            MainField4 = "";
            MainField5 = 0;
        }
    }

    public class CollateralJeweleryData
    {
        [JsonProperty("IsScrap")]
        public bool IsScrap { get; set; }
        [JsonProperty("JeweleryType")]
        public string JeweleryType { get; set; } = "";
        [JsonProperty("Metal")]
        public string Metal { get; set; } = "";
        [JsonProperty("MetalProbe")]
        public string MetalProbe { get; set; } = "";
        [JsonProperty("MetalWeight")]
        public decimal MetalWeight { get; set; }
        [JsonProperty("SizeLength")]
        public decimal SizeLength { get; set; }
        [JsonProperty("StoneTypesText")]
        public string StoneTypesText { get; set; } = "";
    }
}
