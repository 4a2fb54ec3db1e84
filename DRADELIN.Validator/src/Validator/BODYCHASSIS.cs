namespace DRADELIN.Validator
{
    /// <summary>
    /// Валидация кузовных данных
    /// </summary>
    public class BODYCHASSIS
    {
        /// <summary>
        /// Валидация кузовных данных
        /// </summary>
        public static bool Validate(string number)
        {
            var res = false;

            // A slash is required; without one the value always fails.
            var posSeps = number.IndexOf("/");
            if (posSeps > -1)
            {
                var body = number.Substring(0, posSeps).Trim();
                var chassis = number.Substring(posSeps + 1, number.Length - (posSeps + 1)).Trim();

                // Each side must have at least three characters after trimming.
                if (body.Length >= 3 && chassis.Length >= 3)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Форматирование кузовных данных.
        /// Т.к. знак слеша не обязателен и может заменятся пробелом, то форматирование будет заключаться в приведенеии к правильному виду
        /// </summary>
        public static string Format(string number)
        {
            var res = number.ToUpper().Trim();

            // The slash is searched in the original string, so the body and chassis keep their
            // position even though res was trimmed.
            var posSeps = number.IndexOf("/");
            if (posSeps > -1)
            {
                var body = number.Substring(0, posSeps).ToUpper().Trim();
                var chassis = number.Substring(posSeps + 1, number.Length - (posSeps + 1)).ToUpper().Trim();

                if (body.Length >= 3 && chassis.Length >= 3)
                {
                    // "abc/ 123" becomes "ABC / 123"; otherwise only the case and outer spaces
                    // change.
                    res = body + " / " + chassis;
                }
            }

            return res;
        }
    }
}
