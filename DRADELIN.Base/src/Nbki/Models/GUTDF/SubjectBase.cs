/*
 * Empty base for XML subjects; registers Subject_FL as a derived type.
 */
using System;
using System.Xml.Serialization;

namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    [Serializable]
    [XmlInclude(typeof(Subject_FL))]
    public class SubjectBase
    {
    }
}
