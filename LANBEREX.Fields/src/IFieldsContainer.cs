/*
 * Contract for anything that can supply its current list of FieldGroup instances.
 */
using System.Collections.Generic;

namespace LANBEREX.Fields
{
    public interface IFieldsContainer
    {
        List<FieldGroup> GetGroups();
    }
}
