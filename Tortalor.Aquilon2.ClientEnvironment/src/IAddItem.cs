/*
 * Lets a control raise ItemAdded with itself as sender and the Core.Item it added.
 */
using System;
using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment
{
    public interface IAddItem
    {
        event ItemAddedDelegate ItemAdded;
    }

    public delegate void ItemAddedDelegate(Object sender, Core.Item item);
}
