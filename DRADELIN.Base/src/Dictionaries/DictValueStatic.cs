using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;

namespace DRADELIN.Base.Dictionaries
{
    /// <summary>
    /// Статический элемент справочника (код, название, цвет, индекс), отвязанный от хранилища
    /// </summary>
    public class DictValueStatic : DictValueStaticDto
    {
    }
}
