/*
 * Describes watch collateral: CollateralWatchData is the typed payload, and CollateralWatch's
 * FixRedundancy derives the display name and search fields from it, while its serial number serves
 * as the contract number.
 */
using DRADELIN.Base.Collaterals.Common;

namespace DRADELIN.Base.Collaterals.Watch
{
    public class CollateralWatch : CollateralProxy<CollateralWatchData>
    {
        public CollateralWatch()
        {
            this.CollateralType = CollateralTypes.Watch;
        }

        public CollateralWatch(CollateralBase clone)
            : base(clone)
        {

        }

        public override void FixRedundancy()
        {
            base.FixRedundancy();

            CollateralWatchData data = ConcreteData;

            // Name joins aspect, manufacturer and model with ", " and skips empty ones. Aspect
            // "A", an empty manufacturer and model "X" give "A, X".
            this.Name = data?.Aspect ?? "";
            if (!string.IsNullOrEmpty(data?.Manufacturer))
            {
                if (!string.IsNullOrEmpty(this.Name)) this.Name += ", " + data?.Manufacturer; else this.Name = data?.Manufacturer;
            }
            if (!string.IsNullOrEmpty(data?.Model))
            {
                if (!string.IsNullOrEmpty(this.Name)) this.Name += ", " + data?.Model; else this.Name = data?.Model;
            }

            // Series and serial number are combined the same way and stored in MainField3, so
            // either can be found by the smart search.
            var info = data?.Series ?? "";
            if (!string.IsNullOrEmpty(data?.SerialNumber))
            {
                if (!string.IsNullOrEmpty(info)) info += ", ";
                info += data?.SerialNumber;
            }

            this.MainField1 = "";
            this.MainField2 = this.Name;
            this.MainField3 = info;
            this.MainField4 = "";
            this.MainField5 = 0;
        }

        public override string ContractNumberProperty => this.ConcreteData?.SerialNumber ?? "";
    }

    public class CollateralWatchData
    {
        public CollateralWatchData()
        {
        }

        public string Aspect { get; set; } = "";
        public string Manufacturer { get; set; } = "";
        public string Model { get; set; } = "";
        public bool DocumentsExists { get; set; }
        public bool BoxExists { get; set; }
        public string SerialNumber { get; set; } = "";
        public string Series { get; set; } = "";
        public long Wear { get; set; }
        public long Year { get; set; }
        public string Material { get; set; } = "";
        public string MaterialStrap { get; set; } = "";
    }
}
