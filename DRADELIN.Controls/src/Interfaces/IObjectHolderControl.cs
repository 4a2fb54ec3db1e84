/*
 * Holds an object by settable code and read-only name, raising ObjectChanged.
 */
using System;

namespace DRADELIN.Controls.Interfaces
{
    public interface IObjectHolderControl
    {
        long ObjectCode { get; set; }
        string ObjectName { get; }

        event Action ObjectChanged;
    }
}
