namespace DRADELIN.Base.Modules.Configs
{
	/// <summary>Интерфейс, определяющий конфигурацию модуля</summary>
	public interface IModuleConfig
	{
		/// <summary>Инициализация конфигурации модуля</summary>
		/// <returns>Успешно ли произошла инициализация</returns>
		bool Init(out string error);
	}
}
