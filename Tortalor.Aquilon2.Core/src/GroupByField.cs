using System;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// A field of the GROUP BY of a query; "AllSelectedFields" (the default) stands for every
    /// selected field.
    /// </summary>
    [Serializable]
    public class GroupByField
    {
        private string _field = "AllSelectedFields";

        public GroupByField() { }

        public GroupByField(string field)
        {
            _field = field;
        }

        public string Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public GroupByField Clone()
        {
            return new GroupByField(_field);
        }
    }
}
