using System.Collections.Generic;
using DRADELIN.Base.Analytics;

namespace DRADELIN.Base.Users
{
    /// <summary>
    /// класс, который хранит профиль пользователя
    /// </summary>
    public class UserProfileInfo
    {
        /// <summary>
        /// Список вкладок аналитики
        /// </summary>
        public List<AnaliticsTabDto> AnaliticsTabs { get; set; } = new List<AnaliticsTabDto>();
    }
}
