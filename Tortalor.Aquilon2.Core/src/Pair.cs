/*
 * Holds two values of independent types as public mutable fields; the parameterless constructor
 * leaves both at their defaults.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class Pair<FirstType, SecondType>
    {
        public FirstType FirstObject;
        public SecondType SecondObject;

        public Pair() { }
        public Pair(FirstType firstObject, SecondType secondObject)
        {
            FirstObject = firstObject;
            SecondObject = secondObject;
        }
    }
}
