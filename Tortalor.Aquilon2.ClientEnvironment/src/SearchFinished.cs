/*
 * Callback that receives the selected items, keyed by long, once a search finishes.
 */
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment
{
    public delegate void SearchFinished(Dictionary<long, Item> selectedItems);
}
