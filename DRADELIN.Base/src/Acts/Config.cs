/*
 * Holds the act factory type as a settable static, defaulting to ActItemsFactory.
 */
using System;

namespace DRADELIN.Base.Acts
{
    public class Config
    {
        public static Type ActsFactoryType { get; set; } = typeof(ActItemsFactory);
    }
}
