/*
 * Describes real estate collateral. CollateralRealEstateData, with its land and land-share
 * records, is the typed payload that CollateralRealEstate stores as serialized text. FixRedundancy
 * copies a few payload values into the generic name and search fields. The data class constructors
 * create the nested contract, record, land and list objects, so a freshly built payload has all of
 * them set.
 */
using System.Collections.Generic;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.Collaterals.Common;

namespace DRADELIN.Base.Collaterals.RealEstate
{
    public class CollateralRealEstateDataLand
    {
        public CollateralRealEstateDataLand()
        {
            PropertyContract = new DealContract();
        }
        public decimal CadastralCost { get; set; }
        public decimal EstimatedCost { get; set; }
        public decimal Square { get; set; }
        public string LandCategory { get; set; } = "";
        public DealContract PropertyContract { get; set; }
        public string CadastralNumber { get; set; } = "";
    }

    public class CollateralRealEstateData
    {
        public CollateralRealEstateData()
        {
            RealtyRecord = new RealtyRecord();
            PropertyContract = new DealContract();
            Land = new CollateralRealEstateDataLand();
            LandShares = new List<CollateralRealEstateDataLandShare>();
        }

        /// <summary>
        /// Address is not created by the constructor, so it stays null until assigned.
        /// </summary>
        public Address Address { get; set; }
        public decimal TotalArea { get; set; }
        public decimal CadastralCost { get; set; }
        public string RealtyTitle { get; set; } = "";
        public string RealtyName { get; set; } = "";
        public string RealtyUsageType { get; set; } = "";
        public string Floor { get; set; } = "";
        public string CadastralNumber { get; set; } = "";
        public RealtyRecord RealtyRecord { get; set; }
        public DealContract PropertyContract { get; set; }
        public string PropertyRights { get; set; } = "";
        public string TypeOfOwnership { get; set; } = "";
        public CollateralRealEstateDataLand Land { get; set; }
        public List<CollateralRealEstateDataLandShare> LandShares { get; set; }
    }

    public class CollateralRealEstate : CollateralProxy<CollateralRealEstateData>
    {
        /// <summary>
        /// Runs after the base constructor has set None, so the type ends up as Realty.
        /// </summary>
        public CollateralRealEstate()
        {
            this.CollateralType = CollateralTypes.Realty;
        }

        public CollateralRealEstate(CollateralBase clone)
            : base(clone)
        {

        }

        public override void FixRedundancy()
        {
            base.FixRedundancy();

            CollateralRealEstateData data = ConcreteData;

            // Name comes from RealtyTitle and is repeated in MainField2, and RealtyName goes to
            // MainField3, so the smart search matches either name. A null payload gives an empty
            // Name and a null MainField3.
            this.Name = data?.RealtyTitle ?? "";
            this.MainField1 = "";
            this.MainField2 = this.Name;
            this.MainField3 = data?.RealtyName;
            this.MainField4 = "";
            this.MainField5 = 0;
        }

        /// <summary>
        /// Always empty for real estate, unlike the VIN or serial number that the vehicle and watch
        /// classes return.
        /// </summary>
        public override string ContractNumberProperty => "";
    }

    /// <summary>
    /// Carries the same cost, area, contract and cadastral fields as the land record, but without a
    /// land category; the payload keeps these in LandShares.
    /// </summary>
    public class CollateralRealEstateDataLandShare
    {

        public CollateralRealEstateDataLandShare()
        {
            PropertyContract = new DealContract();
        }
        public decimal CadastralCost { get; set; }
        public decimal EstimatedCost { get; set; }
        public decimal Square { get; set; }
        public DealContract PropertyContract { get; set; }
        public string CadastralNumber { get; set; } = "";
    }
}
