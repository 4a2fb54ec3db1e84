/*
 * Describes one agreement type for selection lists: its sort order, title, linked document and a
 * not-used flag. Two further flags mark whether the signing date and the end date are required
 * when a contract of this type is created. ToString returns the title, so the object shows by name
 * wherever it is turned into text.
 */
using System;
namespace DRADELIN.Base.Clients.Agreement
{
    /// <summary>
    /// Объект Тип договора
    /// </summary>
    public class TypeAgreementObject
    {
        /// <summary>
        /// индекс сортировки
        /// </summary>
        public Int64 SortIndex { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Ссылка на документ
        /// </summary>
        public string LinkToDocument { get; set; } = "";


        /// <summary>
        /// Признак не используется
        /// </summary>
        public bool NotUsed { get; set; }

        /// <summary>
        /// Поле обязательно для заполнения при создании договора ДДЛ - дата подписания договора
        /// </summary>
        public bool UsedSigningContract { get; set; }

        /// <summary>
        /// Поле обязательно для заполнения при создании договора ДДЛ - срок действия договора
        /// </summary>
        public bool UsedEndDateOfContract { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
