/*
 * The presenter is given merge items keyed by name, hide flags and source and target contexts, and
 * then exposes CheckedItems and a title.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.MergeUtils
{
    public interface IMergePresenter
    {
        void Init(Dictionary<string, IMergeItem> items, bool hideEquals, bool hideNeTarget, bool hideNeSource, object sourceContext, object targetContext);

        Dictionary<string, IMergeItem> CheckedItems { get; }

        /// <summary>Описание шаблона интерфейса объедниения</summary>
        string Title { get; set; }
    }
}
