using System;
using DRADELIN.Base.Sources;

namespace DRADELIN.Base.Validation
{
    public class CommonValidator
    {
        /// <summary>
        /// Проверяем заполнен ли понятный код источника источно
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateSource(object sourceCode)
        {
            // Convert.ToInt64 throws on a value it cannot convert instead of returning a failed
            // result; null becomes 0.
            var id = Convert.ToInt64(sourceCode);

            if (!SourcesManager.SourcesBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найден источник");
            }

            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// Проверяем заполнен ли понятный код источника истоник
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateSourceWithEmpty(object sourceCode)
        {
            var id = Convert.ToInt64(sourceCode);

            // -1 means no source was chosen, which is accepted as valid.
            if (id != -1 && !SourcesManager.SourcesBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найден источник");
            }

            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// Проверяем заполнен ли понятный код филиала филиал
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateFilial(object sourceCode)
        {
            var id = Convert.ToInt64(sourceCode);

            if (!Filials.Config.FilialsBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найден филиал");
            }

            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// Проверяем заполнен ли понятный код филиала филиал
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateFilialWithEmpty(object sourceCode)
        {
            var id = Convert.ToInt64(sourceCode);

            // -1 means no branch was chosen, which is accepted as valid.
            if (id != -1 && !Filials.Config.FilialsBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найден филиал");
            }

            return new Tuple<bool, string>(true, "");
        }


        /// <summary>
        /// Проверяем юр лицо
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateCompany(object sourceCode)
        {
            var id = Convert.ToInt64(sourceCode);

            if (!Companies.Config.CompaniesBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найдено юр.лицо");
            }

            return new Tuple<bool, string>(true, "");
        }
        /// <summary>
        /// Проверяем юр лицо
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateCompanyWithEmpty(object sourceCode)
        {
            var id = Convert.ToInt64(sourceCode);

            // -1 means no company was chosen, which is accepted as valid.
            if (id != -1 && !Companies.Config.CompaniesBuffer.ContainsKey(id))
            {
                return new Tuple<bool, string>(false, "не найдено юр.лицо");
            }

            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// Проверяем что в компоненте ddlTimeRemind время отлично от времени минимальной системной даты
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static Tuple<bool, string> ValidateDdlTimeRemindAtCtrlRemindersPanel(object val)
        {
            var isValid = true;
            var result = string.Empty;

            var dt = OBBELOR.Libs.DateTime2.MinSystemDate;

            // val.ToString() throws on null, so a value must always be passed.
            var ts = Reminder.GetReminderTime(val.ToString());

            // A time equal to the hours and minutes of the minimum system date counts as not
            // chosen; seconds are ignored.
            if (ts == new TimeSpan(dt.Hour, dt.Minute, 0))
            {
                isValid = false;
                result = "Некорректно указано значение";
            }

            return Tuple.Create(isValid, result);
        }

    }
}
