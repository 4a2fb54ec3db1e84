using System.Collections.Generic;

namespace LANBEREX.Shared
{
    /// <summary>
    /// повреждения детали
    /// </summary>
    public class PartDamage
    {
        /// <summary>
        /// Координата Х (left)
        /// </summary>
        public string X = "";

        /// <summary>
        /// Y (top)
        /// </summary>
        public string Y = "";

        /// <summary>
        /// комментарий
        /// </summary>
        public string Comment = "";

        /// <summary>
        /// Тип повреждения
        /// </summary>
        public string DamageType = "";

        /// <summary>
        /// Тип ремонта
        /// </summary>
        public string RepairType = "";

        /// <summary>
        /// Конструктор
        /// </summary>
        public PartDamage()
        {
        }

        /// <summary>
        /// Укомплектовать список типами повреждений по умолчанию
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDefaultDamages()
        {
            // A new list is built on every call, so callers may change it without affecting later
            // calls.
            List<string> list = new List<string>()
            {
                "Скол",
                "Царапина",
                "Вмятина",
                "Трещина",
                "Отсутсвует",
                "Другое",
            };

            // The spelling of these entries is the stored value; existing data compared against
            // them must match it exactly.
            return list;
        }

        /// <summary>
        /// Укомплектовать список ремонтных воздействий по умолчанию
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDefaultRepairs()
        {
            // "Замена" must stay exactly this word, because Step_Body matches RepairType against
            // it, case-insensitively, to split replacement costs from other costs.
            List<string> list = new List<string>()
            {
                "Окраска",
                "Замена",
                "Полировка",
                "Другое",
            };

            return list;
        }
    }
}
