using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Dogovors
{
    /// <summary>Фабрика для создания объектов договоров</summary>
    public interface IContractItemsFactory
    {
        /// <summary>Создаёт экземпляр договора</summary>
        /// <returns>Инстанс заявки или договора</returns>
        BaseDogovor CreateContractInstance(Item item);

        /// <summary>Формирует условие для поиска по вводимому тексту</summary>
        /// <param name="text">Строка поиска</param>
        /// <returns>Объект запроса</returns>
        Query SearchContractsFilter(string text);
    }
}
