using System.Linq;
using System.Web;

namespace DRADELIN.Base.WebHelpers
{
    /// <summary>
    /// HTML helpers of the web lists.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Ссылка для набора номера телефона: href со знаком "+" и цифрами номера, текст - номер как он передан
        /// </summary>
        public static string GetPhoneHtmlLink(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return "";
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            return "<a href='tel:" + (phone.TrimStart().StartsWith("+") ? "+" : "") + digits + "'>" + HttpUtility.HtmlEncode(phone) + "</a>";
        }
    }
}
