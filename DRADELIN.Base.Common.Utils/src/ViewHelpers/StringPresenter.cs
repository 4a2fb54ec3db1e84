namespace DRADELIN.Base.Common.Utils.ViewHelpers
{
	/// <summary>
	/// A value with the text it is shown as (lists, drop-downs); ToString gives the text.
	/// </summary>
	public class StringPresenter<T>
	{
		public StringPresenter(T value, string text)
		{
			Value = value;
			Text = text;
		}

		public T Value { get; }

		public string Text { get; }

		public override string ToString()
		{
			return Text ?? "";
		}
	}
}
