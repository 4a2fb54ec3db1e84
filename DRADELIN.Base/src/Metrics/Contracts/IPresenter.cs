namespace DRADELIN.Base.Metrics.Contracts
{
    /// <summary>Презентер</summary>
    public interface IPresenter
    {
        /// <summary>Осуществляет презентацию элемента метрики</summary>
        /// <param name="item">Элемент</param>
        string Present(object item);
    }

    /// <summary>Презентер</summary>
    /// <typeparam name="T">Тип презентуемого элемента</typeparam>
    public interface IPresenter<in T> : IPresenter
    {
        /// <summary>Осуществляет презентацию элемента метрики</summary>
        /// <param name="item">Элемент</param>
        string Present(T item);
    }
}
