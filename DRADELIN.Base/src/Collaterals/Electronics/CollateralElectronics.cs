/*
 * Describes an electronics collateral item, and in FixRedundancy derives its display fields from
 * the JSON-mapped data. Name joins Aspect, Manufacturer and Model with commas, skipping empty
 * parts, and the serial number serves as both MainField3 and the contract number property.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals.Common;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.Collaterals.Electronics
{
    public class CollateralElectronics : CollateralProxy<CollateralElectronicsData>
    {
        public CollateralElectronics()
        {
            CollateralType = CollateralTypes.Electronics;
        }

        public override string ContractNumberProperty => ConcreteData?.SerialNumber ?? "";

        public CollateralElectronics(CollateralBase clone)
             : base(clone)
        {
        }

        /// <summary>
        /// Example: Aspect "", Manufacturer "Maker" and Model "X1" give "Maker, X1"; all three
        /// empty, or no data, give "". The base FixRedundancy runs first, and the field assignments
        /// here come after it.
        /// </summary>
        public override void FixRedundancy()
        {
            base.FixRedundancy();

            var data = ConcreteData;
            Name = data?.Aspect ?? "";
            if (!string.IsNullOrEmpty(data?.Manufacturer))
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    Name += ", " + data?.Manufacturer;
                }
                else
                {
                    Name = data?.Manufacturer;
                }
            }
            if (!string.IsNullOrEmpty(data?.Model))
            {
                if (!string.IsNullOrEmpty(Name))
                {
                    Name += ", " + data?.Model;
                }
                else
                {
                    Name = data?.Model;
                }
            }

            MainField1 = "";
            MainField2 = Name;
            // With no data this is null, unlike ContractNumberProperty, which falls back to "".
            MainField3 = data?.SerialNumber;
            MainField4 = "";
            MainField5 = 0;
        }
    }

    public class CollateralElectronicsData
    {
        [JsonProperty("Aspect")]
        public string Aspect { get; set; } = "";
        [JsonProperty("Manufacturer")]
        public string Manufacturer { get; set; } = "";
        [JsonProperty("Model")]
        public string Model { get; set; } = "";
        [JsonProperty("Specification")]
        public string Specification { get; set; } = "";
        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; } = "";
    }
}
