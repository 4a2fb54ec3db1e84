namespace DRADELIN.Base.DocumentsNs.DocumentTemplates
{
	/// <summary>Типы шаблонов в связи с контекстом их применения</summary>
	public enum DocumentTemlateTypes
	{
		/// <summary> Печатная форма.</summary>
		PrintingForm,

		/// <summary> Бухгалтерский документ.</summary> 
		Accounting
	}

	/// <summary>Типы источника, откуда был создан документ</summary>
    public enum DocumentTemplateSourceTypes
    {
		/// <summary>Тип неизвестен</summary>
        None,

		/// <summary>Пакет документов</summary>
        DocumentPackage,

		/// <summary>Договор</summary>
        Contract,

		/// <summary>Запрос</summary>
        Request
    }
}
