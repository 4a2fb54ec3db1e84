/*
 * Combines a list of PdnInfo entries into one ratio: the summed payments divided by the mean
 * income, with 0 returned when there is nothing to compute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.FinTech.PDN
{
    public class TotalPdn
    {
        private List<PdnInfo> _items = new List<PdnInfo>();

    	public TotalPdn() { }

    	public TotalPdn(List<PdnInfo> items) {
    		// Keeps the caller's list itself, so later changes to it show up in every total.
    		_items = items;
    	}

    	public List<PdnInfo> Items {
    		get { return _items; }
    		private set { _items = value; }
    	}

    	public double TotalAvveragePayment {
    		get {
    			if (_items == null || _items.Count <= 0) {
    				return 0;
    			}
    			return _items.Sum(x => x.AvveragePaymentForCalc);
    		}
    	}

    	public double TotalAverageIncome {
    		get {
    			if (_items == null || _items.Count <= 0) {
    				return 0;
    			}
    			// This is the mean income across the entries, not their sum.
    			return _items.Average(x => x.AvverageIncome);
    		}
    	}

    	public double ResultPdn {
    		get {
				// For example, payments of 300 and 200 with incomes of 1000 and 3000 give 500 /
				// 2000 = 0.25. Zero or negative mean income yields 0 rather than dividing.
				if (TotalAverageIncome > 0) {
					return TotalAvveragePayment/TotalAverageIncome;
				} else {
					return 0;
				}
    		}
    	}
    }
}
