/*
 * Two-way typed conversion contract, each direction receiving an extra parameter and a culture.
 */
using System.Globalization;

namespace DRADELIN.Base.Common.Utils.Converting
{
    public interface IValueConverter<TIn, TOut>
    {
        TOut Convert(TIn value, object parameter, CultureInfo culture);
        TIn ConvertBack(TOut value, object parameter, CultureInfo culture);
    }
}
