namespace DRADELIN.Base.Security
{
	/// <summary>
	/// Состояние Заявления на СБ
	/// <para>1 - в работе</para>
	/// <para>2 - Отмена заявления</para>
	/// <para>3 - Нужна информация</para>
	/// <para>4 - ОДОБРЕНО</para>
	/// </summary>
	public enum SecurityStatementStates
	{
		/// <summary>
		/// Undefined is 0, which makes it the default value.
		/// </summary>
		Undefined = 0,
		InProgress = 1,
		Cancel = 2,
		Needinfo = 3,
		Success = 4,
	}
}
