/*
 * Describes one term of an ORDER BY clause: either a property or field id with a direction and a
 * table alias, or a raw SQL fragment in Custom that SortManager appends as it stands. The class is
 * serializable, but IsLocal is excluded from serialization.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class SortCondition
    {
        #region Member

        private long _propertyId;
        private SortModes _sortMode;
        public string Custom;
        /// <summary>
        /// Table alias that SortManager puts before the column name; constructors without a table
        /// argument keep "maintable".
        /// </summary>
        private string _searchTable = "maintable";
        [NonSerialized]
        public bool IsLocal = false;
        #endregion

        #region Properties

        public long PropertyId
        {
            get { return _propertyId; }
            set { _propertyId = value; }
        }
        public SortModes SortMode
        {
            get { return _sortMode; }
            set { _sortMode = value; }
        }
        public string Table
        {
            get { return _searchTable; }
            set { _searchTable = value; }
        }

        #region Constructors
        public SortCondition()
        {

        }
        public SortCondition(long property, SortModes sortMode)
        {
            _propertyId = property;
            SortMode = sortMode;
        }
        public SortCondition(DbItemField field, SortModes sortMode)
        {
            // Ids from DbItemField are zero or negative, which is how SortManager tells them apart
            // from real property ids above zero.
            _propertyId = (int)field;
            SortMode = sortMode;
        }




        public SortCondition(long property, SortModes sortMode, string table)
        {
            _searchTable = table;
            _propertyId = property;
            SortMode = sortMode;
        }
        public SortCondition(DbItemField field, SortModes sortMode, string table)
        {
            _searchTable = table;
            _propertyId = (int)field;
            SortMode = sortMode;
        }


        /// <summary>
        /// PropertyId, SortMode and Table keep their defaults here, because SortManager returns
        /// early when Custom is set.
        /// </summary>
        public SortCondition(string custom)
        {
            Custom = custom;
        }
        #endregion
        #endregion

        #region Clone

        /// <summary>
        /// IsLocal is not copied, so the clone starts with it false.
        /// </summary>
        public SortCondition Clone()
        {
            return new SortCondition(null)
            {
                _propertyId = _propertyId,
                _searchTable = (string)_searchTable.Clone(),
                _sortMode = _sortMode,
                Custom = Custom == null ? null : (string)Custom.Clone()
            };
        }

        #endregion
    }
}
