/*
 * Base for concrete collateral classes that keep their type-specific data as serialized text in
 * ConcreteDataStr and expose it as a typed, cached object through ConcreteData, which subclasses
 * read in their FixRedundancy overrides.
 */
using Newtonsoft.Json;
using System;
using DRADELIN.Base.Common.Utils.Containers;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Collaterals.Common
{
    public abstract class CollateralProxy<T> : CollateralBase, ICollateral<T> where T : class
    {
        protected CollateralProxy()
        {
            CollateralType = CollateralTypes.None;
        }

        /// <summary>
        /// Copies the id, the loaded flag and the values of an existing record, so a generic row
        /// can be viewed as a concrete type.
        /// </summary>
        protected CollateralProxy(CollateralBase clone)
        {
            if (clone == null)
                throw new ArgumentNullException("clone");
            this.IdField = clone.Id;
            this.LoadedField = clone.Loaded;
            this.SetAllValuesFrom(clone, false, true, true);
        }

        T _concreteData;

        public virtual T ConcreteData
        {
            get
            {
                if (_concreteData == null)
                    _concreteData = ConcreteDataStr.Deserialize<T>();
                return _concreteData;
            }
            // The cache is cleared and the text stored before FixRedundancy runs, because
            // overrides read ConcreteData back from that text; null is stored as empty text.
            // Changes made to an object returned by the getter reach the text only when it is
            // assigned again.
            set
            {
                _concreteData = null;
                ConcreteDataStr = value?.Serialize() ?? "";
                FixRedundancy();
            }
        }
    }
}
