/*
 * Holds the connection settings for one payment provider as static fields shared across the
 * process; Init fills them from the application configuration and RSBEnabled checks them. Init
 * must run before RSBEnabled is read: until then every field is an empty string and the provider
 * reports as disabled.
 */
namespace DRADELIN.Base.Money.PaymentProviders
{

    /// <summary>
    /// Реквизиты для работы с провайдером
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Адрес сервиса
        /// </summary>
        public static string PaymentService_RSB_URL = "";

        /// <summary>
        /// Логин
        /// </summary>
        public static string PaymentService_RSB_Login = "";

        /// <summary>
        /// Пароль
        /// </summary>
        public static string PaymentService_RSB_Password = "";

        /// <summary>
        /// Пароль сертификата
        /// </summary>
        public static string PaymentService_RSB_CertPassword = "";

        /// <summary>
        /// Возвращает true, если по всем пунктам все указано
        /// </summary>
        public static bool RSBEnabled => !string.IsNullOrEmpty(PaymentService_RSB_URL) && !string.IsNullOrEmpty(PaymentService_RSB_Login) && !string.IsNullOrEmpty(PaymentService_RSB_Password) && !string.IsNullOrEmpty(PaymentService_RSB_CertPassword);

        /// <summary>
        /// Инициализация конфигурации
        /// </summary>
        /// <param name="exception">Ошибка</param>
        /// <returns></returns>
        public static bool Init(out string exception)
        {
            // Errors from each lookup are appended, each ending with CRLF. A failure on one key
            // still lets the remaining keys load, and the caller gets one message listing every
            // failure.
            exception = "";
            string error;
            if (!global::DRADELIN.Base.Config.InitConfigurationValue("PaymentService_RSB_URL", out PaymentService_RSB_URL, "", out error))
            {
                exception = exception + error + "\r\n";
            }

            if (!global::DRADELIN.Base.Config.InitConfigurationValue("PaymentService_RSB_Login", out PaymentService_RSB_Login, "", out error))
            {
                exception = exception + error + "\r\n";
            }

            if (!global::DRADELIN.Base.Config.InitConfigurationValue("PaymentService_RSB_Password", out PaymentService_RSB_Password, "", out error))
            {
                exception = exception + error + "\r\n";
            }

            if (!global::DRADELIN.Base.Config.InitConfigurationValue("PaymentService_RSB_CertPassword", out PaymentService_RSB_CertPassword, "", out error))
            {
                exception = exception + error + "\r\n";
            }

            // True only when no lookup reported an error. For example, a failing Login lookup
            // alone yields its message plus CRLF and false, while URL, Password and CertPassword
            // are still assigned.
            return string.IsNullOrEmpty(exception);
        }
    }
}
