namespace DRADELIN.Base.Metrics.Contracts
{
    /// <summary>Скалярное выражение метрики</summary>
    public interface IScalar<out T> : IScalar
    {
        /// <summary>Строго типизированное значение скалярного выражения</summary>
        new T Value { get; }
    }

    /// <summary>Скалярное выражение</summary>
    public interface IScalar
    {
        /// <summary>Презентация скалярного выражения</summary> 
        string Presentation { get; }

        /// <summary>Значение скалярного выражения</summary> 
        object Value { get; }

        /// <summary>Строго типизированное значение скалярного выражения</summary>  
        T GetValue<T>();

        /// <summary>
        /// Returns a new scalar and is expected to leave both operands unchanged.
        /// </summary>
        IScalar Add(IScalar other);

        /// <summary>
        /// Computes this value minus other.
        /// </summary>
        IScalar Substract(IScalar other);
    }
}
