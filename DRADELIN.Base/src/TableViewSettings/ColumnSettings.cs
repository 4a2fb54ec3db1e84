/*
 * Holds one table column's display settings: identity, titles, width, position, sort and flag
 * values. Clone copies every property into a new instance, and ToDto projects a subset of them
 * into a column DTO.
 */
using System;

namespace DRADELIN.Base.TableViewSettings
{
    [Serializable]
    public class ColumnSettings: ICloneable
    {
        public string Id { get; set; }
        public int Position { get; set; }

        public string Title { get; set; }
        /// <summary>
        /// Starts empty, so DisplayTitle returns Title until a non-empty value is set.
        /// </summary>
        private string _displayTitle = "";
        public string DisplayTitle
        {
            // An empty display title falls back to Title, so setting it to "" restores the
            // default.
            get { return !string.IsNullOrEmpty(_displayTitle) ? _displayTitle : Title; }
            set { _displayTitle = value; }
        }

        public int Width { get; set; }
        /// <summary>
        /// New columns start with IsUsage true; every other flag starts false.
        /// </summary>
        public bool IsUsage { get; set; } = true;
        public bool IsColorForAllRow { get; set; }
        public bool IsSorted { get; set; }
        /// <summary>
        /// Starts as "" rather than null; only the five-argument constructor sets it, and ToDto
        /// passes it on unchanged.
        /// </summary>
        public string SortProperty { get; set; } = "";
        public int SortedDirection { get; set; }
        public bool IsBasicColumn { get; set; }

        public ColumnSettings()
        {
            
        }

        /// <summary>
        /// Position stays 0 with this constructor and the next one; only the four-argument form
        /// taking a position sets it.
        /// </summary>
        public ColumnSettings(string id, string title, int width, bool isBasicColumn)
        {
            Id = id;
            Title = title;
            Width = width;
            IsBasicColumn = isBasicColumn;
        }
        public ColumnSettings(string id, string title, int width) : this(id, title, width, false)
        {
        }
        /// <summary>
        /// Sets the same four fields as the four-argument constructor, written out rather than
        /// chained, plus SortProperty.
        /// </summary>
        public ColumnSettings(string id, string title, int width, bool isBasicColumn, string sortProperty)
        {
            Id = id;
            Title = title;
            Width = width;
            IsBasicColumn = isBasicColumn;
            SortProperty = sortProperty;
        }

        /// <summary>
        /// Leaves IsBasicColumn false and SortProperty at "".
        /// </summary>
        public ColumnSettings(string id, string title, int width, int position)
        {
            Id = id;
            Title = title;
            Width = width;
            Position = position;
        }

        public object Clone()
        {
            // DisplayTitle is copied through its getter, so a clone stores the fallback Title as
            // an explicit display title.
            return new ColumnSettings
            {
                Id = this.Id,
                Position = this.Position,
                Title = this.Title,
                DisplayTitle = this.DisplayTitle,
                Width = this.Width,
                IsSorted = this.IsSorted,
                IsUsage = this.IsUsage,
                IsColorForAllRow = this.IsColorForAllRow,
                SortedDirection = this.SortedDirection,
                IsBasicColumn = this.IsBasicColumn,
                SortProperty = this.SortProperty
            };
        }

        /// <summary>
        /// Spaces in Id become underscores, so "Client name" gives "Client_name"; a null Id throws
        /// here. Title takes DisplayTitle, so the fallback to Title applies. IsUsage, IsSorted,
        /// SortedDirection and IsBasicColumn are not copied into the DTO.
        /// </summary>
        public Modules.DtoFactory.Classes.ColumnDto ToDto()
        {
            return new Modules.DtoFactory.Classes.ColumnDto()
            {
                Id = Id.Replace(" ", "_"),
                Title = DisplayTitle,
                Width = Width,
                Position = Position,
                IsColorForAllRow = IsColorForAllRow,
                SortProperty = this.SortProperty
            };
        }
    }

}
