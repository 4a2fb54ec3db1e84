using System.Data.Entity;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Money;
using DRADELIN.Base.Products;

namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Колонка
    /// </summary>
    public class ColumnDto
    {
        /// <summary>
        /// Идентификатор колонки
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; } = "";
        
        /// <summary>
        /// Свойство, по которому сортировать поле в таблицах
        /// </summary>
        public string SortProperty { get; set; } = "";

        /// <summary>
        /// Parameterless constructor for deserialization. It leaves Position and Width at 0 and
        /// IsColorForAllRow false.
        /// </summary>
        public ColumnDto()
        {
            
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="id">Идентификатор колонки</param>
        /// <param name="title">Заголовок</param>
        /// <param name="position">Позиция</param>
        /// <param name="width">Ширина</param>
        /// <param name="isColorForAllRow">Перекрашиает всю строку таблицы</param>
        public ColumnDto(string id, string title, long position, long width, bool isColorForAllRow)
        {
            // Values are stored as given, with no range checks; a zero or negative width passes
            // through.
            Id = id;
            Title = title;
            Position = position;
            Width = width;
            IsColorForAllRow = isColorForAllRow;
        }

        /// <summary>
        /// When true, the column's color is applied to the whole table row, not just its cell.
        /// </summary>
        public bool IsColorForAllRow { get; set; }

        /// <summary>
        /// Позиция колонки в таблице
        /// </summary>
        public long Position { get; set; }

        /// <summary>
        /// Ширина колонки
        /// </summary>
        public long Width { get; set; }
    }
}
