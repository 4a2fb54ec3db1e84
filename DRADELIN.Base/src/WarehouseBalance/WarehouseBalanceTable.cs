/*
 * Holds one warehouse's name with its summed item count and value, as filled by
 * GetWarehouseListWithCountNom.
 */
namespace DRADELIN.Base.WarehouseBalance {

	public class WarehouseBalanceTable {
		
		public string WarehouseTitle {
			get;
			set;
		}

		public decimal CountNomenclature {
			get;
			set;
		}

		public decimal PriceNomenclature {
			get;
			set;
		}
	}
}
