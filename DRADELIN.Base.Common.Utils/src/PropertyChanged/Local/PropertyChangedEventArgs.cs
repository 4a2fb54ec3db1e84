// ReSharper disable once CheckNamespace
namespace DRADELIN.Base.Common.Utils.PropertyChanged.Local
{
	/// <summary>
	/// Immutable value holding a property name with its new and old value; the constructor takes
	/// the new value first, and the old value defaults to default(T).
	/// </summary>
	public struct PropertyChangedEventArgs<T>
	{
		public string PropertyName { get; }

		public T OldValue { get; }

		public T NewValue { get; }

		public PropertyChangedEventArgs(string propertyName, T newValue, T oldValue = default (T))
		{
			PropertyName = propertyName;
			OldValue = oldValue;
			NewValue = newValue;
		}
	}
}
