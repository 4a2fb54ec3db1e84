using System;

namespace DRADELIN.Base.WPF.Utils.Annotations
{
    /// <summary>
    /// Помечает параметр, поле, свойство или результат метода, которые не могут быть null.
    /// Только подсказка для анализа кода: во время выполнения ничего не проверяет.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.GenericParameter)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
