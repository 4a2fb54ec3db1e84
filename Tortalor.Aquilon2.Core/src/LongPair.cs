/*
 * Holds two long identifiers, a catalog id and an element id. Both are set together by the
 * constructor and can be read or replaced afterwards. The class is serializable so it can be
 * stored as an object value.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class LongPair
    {
        private long _catalogId;

        public long CatalogId {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        private long _elementId;

        public long ElementId {
            get { return _elementId; }
            set { _elementId = value; }
        }

        public LongPair(long catalogId, long elementId)
        {
            this.CatalogId = catalogId;
            this.ElementId = elementId;

        }
    }

}
