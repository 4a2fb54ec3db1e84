using System.Collections.Generic;

namespace DRADELIN.Base.Security
{
    /// <summary>
    /// Токен доступа к отчетам из настройки AvailableTokens и адреса, с которых он действует
    /// </summary>
    public class AvailableToken
    {
        public string Token { get; set; }

        /// <summary>
        /// Адреса, с которых допускается токен; пустой список - с любого адреса
        /// </summary>
        public List<string> Ips { get; set; } = new List<string>();

        public bool IsValid(string ip)
        {
            return Ips == null || Ips.Count == 0 || Ips.Contains(ip);
        }
    }
}
