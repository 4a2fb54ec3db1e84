/*
 * Defines an exception naming an incorrectly initialized class, followed by caller-supplied detail
 * text.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class InvalidInitializationException : Exception
    {
        public InvalidInitializationException(string className,  string additionalInfo) 
            : base(string.Format("Class {0} is not correctly initialized. {1}", className, additionalInfo))
        {

        }
    }
}
