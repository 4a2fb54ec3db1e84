namespace Tortalor.Aquilon2.ClientEnvironment.ControlsCreator
{
    /// <summary>
    /// Работа с GUI для конфигурирования контролов управления
    /// </summary>
    public interface IControlsCreatorGUI
    {
        /// <summary>
        /// Settable, like the container's CatalogId, so the settings screen can be pointed at a
        /// catalog.
        /// </summary>
        long CatalogId
        {
            get;
            set;
        }
        /// <summary>
        /// Метод предоставляет список уникальных идентификаторов страниц,
        /// возвращается только положительный результат, если дерево загружается
        /// динамически, задавая идентификатор
        /// </summary>
        string[] GetTreeViewUniqueIDs();
        /// <summary>
        /// Возвращает установку текущего контрола в виде строки
        /// </summary>
        string CurrentSettings
        {
            // Returned as one string, the form GenerateControl accepts in its settings argument.
            get;
        }
        /// <summary>
        /// Название файла котнейнера первоначальных установок
        /// используется при первоначальном создании контрола без GUI
        /// </summary>
        string ControlsSettingsContainerFileName
        {
            get;
        }
        /// <summary>
        /// true, если дерерво загружается динамически
        /// </summary>
        bool IsDynamicLoading
        {
            get;
            // Settable, so the loading mode can be switched after the screen is created.
            set;
        }

        
    }
}
