using Tortalor.Aquilon2.Core;

namespace Tortalor.Aquilon2.ClientEnvironment.ControlsCreator
{
    /// <summary>
    /// Контрект работы с сохранением и вызовов функций манипулирования контролов управления
    /// </summary>
    public interface IControlsCreatorContainer
    {
        /// <summary>
        /// Название контрола
        /// </summary>
        string ControlName
        {
            // Read-only here; implementations supply the name and callers cannot change it through
            // this contract.
            get;
        }
        /// <summary>
        /// Название файла котнейнера первоначальных установок
        /// используется при первоначальном создании контрола без GUI
        /// </summary>
        string ControlsSettingsContainerFileName
        {
            // Both this contract and the settings screen expose this file name, so keep the two in
            // agreement.
            get;
        }
        /// <summary>
        /// Автор контрола
        /// </summary>
        string ControlAutor
        {
            get;
        }
        /// <summary>
        /// название типа контрола
        /// </summary>
        string ControlTypeName
        {
            get;
        }
        /// <summary>
        /// Каталог к которому приписан контрол
        /// </summary>
        long CatalogId
        {
            get;
            // Settable so the container can be reassigned to another catalog; GenerateControl
            // still takes its own catalogId argument.
            set;
        }
        /// <summary>
        /// Проверяет дерево настроек на предмет содержания позиции дерева
        /// Дерево возможно не только в GUI настроек,
        /// сейчас/всегда интересует только этот случай
        /// </summary>
        bool GuiSettingsContainsTree
        {
            // Read-only flag; callers check it before relying on tree identifiers from the
            // settings screen.
            get;
        }
        /// <summary>
        /// Создает файл контрола управления
        /// </summary>
        /// <param name="currentLanguage">Текущий язык генерации</param>
        /// <param name="controlFileName">контрола файла контрола</param>
        /// <param name="catalogId">ИД каталога</param>
        bool GenerateControl(ContentLanguage currentLanguage, string controlFileName, long catalogId, string settings, string siteRootFolder, string templatesRootFolder);

    }
}
