namespace DRADELIN.Base.Documents
{
    /// <summary>Типы формата документа для хранения в БД</summary>
	public enum DocumentFormats
	{
		/// <summary>Неизвестный тип</summary>
        Unknown = -1,

		/// <summary>Формат DOCX</summary>
        DOCX = 0,

		/// <summary>Формат HTML</summary>
        HTML = 1,

		/// <summary>Формат XLS</summary>
        XLS = 2
    }
}
