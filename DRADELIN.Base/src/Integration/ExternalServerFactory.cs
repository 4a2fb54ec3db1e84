/*
 * Creates the back-office integration object from a type-name string, falling back to
 * Config.Modules_BackOfficeSystem_ApiClass when none is passed. Three failures give null plus a
 * message in error: the type cannot be found, it cannot be created, or it does not implement
 * IExternalServer.
 */
using LANBEREX.Fields;
using System;
using DRADELIN.Base.Integration;

namespace DRADELIN.Base.Integration
{
	/// <summary>
	/// Фабрика интеграции с бэк-офис-системой
	/// </summary>
	public class ExternalServerFactory
	{
		/// <summary>
		/// Получить объект менеджера API
		/// </summary>
		/// <param name="error">объект ошибки</param>
		/// <param name="apiClass">код API</param>
		/// <returns></returns>
		public static IExternalServer GetManager(out string error, string apiClass = "")
		{
			error = "";
			//
			if (string.IsNullOrEmpty(apiClass)) {
				apiClass = Config.Modules_BackOfficeSystem_ApiClass;
			}
			IExternalServer manager = null;
			//
			if (!string.IsNullOrEmpty(apiClass)) {
				Type tp = Reflection.GetTypeByStringName(apiClass);
				if (tp != null) {
					// Activator.CreateInstance uses the public parameterless constructor and
					// throws, rather than returning null, when none exists; such exceptions pass
					// to the caller.
					Object managerObject = Activator.CreateInstance(tp);
					if (managerObject != null) {
						if (managerObject is IExternalServer) {
							manager = managerObject as IExternalServer;
						} else {
							error = "Указанный инеграционный класс не соответсвует базовому интерфейсу DRADELIN.Int.IBase";
						}
					} else {
						error = "Не удалось создать экземпляр интеграционного класса (" + tp.ToString() + ")";
					}
				} else {
					error = "Не удалось инициализировать интеграционный класс: " + apiClass;
				}
			} else {
				error = "Конфигурация интеграции с внешней ИС указана неверно. Не задан параметр 'Modules_BackOfficeSystem_ApiClass'";
			}
			//
			return manager;
		}
	}
}
