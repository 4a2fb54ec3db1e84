/*
 * Calc returns a double computed from contract and tariff day counts plus an untyped tariff, and
 * passes the current price and tariff value out. GetDefaultTarif picks a tariff from a list.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Tarifs
{
    public interface ICalc
    {
        double Calc(int contractCountDays, int tarifCountDays, object tarif, double customCurrentPrice,
            out double currentPrice, out object tarifValue);

        TarifSettingsItem GetDefaultTarif(List<TarifSettingsItem> tarifs);
    }
}
