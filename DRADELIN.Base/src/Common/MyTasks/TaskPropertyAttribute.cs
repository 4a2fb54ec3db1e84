/*
 * Marks a task property that VerySmartTask loads, saves and copies by reflection, and names its
 * change flag, default and group.
 */
using System;

namespace DRADELIN.Base.Common.MyTasks
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class TaskPropertyAttribute : Attribute
    {
        public string IsChangedName { get; set; }
        public object DefaultValue { get; set; }
        public string PropertyGroup { get; set; }
    }
}
