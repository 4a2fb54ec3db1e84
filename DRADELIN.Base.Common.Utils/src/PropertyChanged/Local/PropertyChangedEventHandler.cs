/*
 * Property-change event delegate whose argument class is parameterised by T.
 */
using Contracts = System.Diagnostics.Contracts;

namespace DRADELIN.Base.Common.Utils.PropertyChanged.Local
{
    public delegate void PropertyChangedEventHandler<T>(object sender, PropertyChangedEventArgs<T> args);
}
