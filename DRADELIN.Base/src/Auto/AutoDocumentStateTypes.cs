namespace DRADELIN.Base.Auto
{
    /// <summary>
	/// Состояния (в части подсветки) документа юзера
	/// </summary>
	public enum AutoDocumentStateTypes
	{
		/// <summary>
		/// Не определено
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Просрочен
		/// </summary>
		Overdue = 1,
		
		/// <summary>
		/// Почти просрочен
		/// </summary>
		ApproachingOverdue = 2,
		
		/// <summary>
		/// Успешно закончен
		/// </summary>
		Success = 3
    }
}
