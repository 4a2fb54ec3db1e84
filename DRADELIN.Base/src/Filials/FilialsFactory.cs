using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Users;
using BaseInfo = Tortalor.Aquilon2.Core.BaseInfo;

namespace DRADELIN.Base.Filials
{
    public class FilialsFactory
    {
        /// <summary>
        /// Возвращает филиал по его идентификатору из буфера
        /// </summary>
        /// <param name="id">Идентификатор филиала</param>
        /// <returns>Филиал</returns>
        public static Filial GetFilialByIdFromBuffer(long id)
        {
            // Linear scan over the cache values; returns null when no cached branch has this ID.
            return Config.FilialsBuffer.Values.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Возвращает строку с названием филиалов из их идентификаторов. Если найдено несколько филиалов, то названия разделяются запятой
        /// </summary>
        /// <param name="filialIds">сисок идентификаторов филиалов</param>
        /// <returns>Строка с названием</returns>
        public static string GetAllFilialsTitleFromBuffer(IEnumerable<long> filialIds)
        {
            List<string> titles = new List<string>();
            foreach (long filialId in filialIds)
            {
                // Ids missing from the cache add an empty title, so the result may contain empty
                // entries such as "A,,B".
                titles.Add(GetFilialTitleFromBuffer(filialId));
            }
            return String.Join(",", titles);
        }

        /// <summary>
        /// Возвращает название филиала по его идентификатору из буфера
        /// </summary>
        /// <param name="filialId">Идентификатор филиала</param>
        /// <returns>Название филиала</returns>
        public static string GetFilialTitleFromBuffer(long filialId)
        {
            string title = "";
            if (Config.FilialsBuffer.ContainsKey(filialId))
            {
                title = Config.FilialsBuffer[filialId].Title;
            }
            return title;
        }

        /// <summary>
        /// Возвращает префикс филиала по его идентификатору из буфера
        /// </summary>
        /// <param name="filialId">Идентификатор филиала</param>
        /// <returns>Префикс филиала</returns>
        public static string GetFilialPrefixFromBuffer(long filialId)
        {
            string prefix = "";
            if (Config.FilialsBuffer.ContainsKey(filialId))
            {
                Filial regFilial = Config.FilialsBuffer[filialId];
                prefix = regFilial.FilialPrefix;
                
                // Если префикс оказался пустым, создаем его из первого символа названия филиала
                if (prefix == "" && regFilial.Title != "")
                {
                    prefix = regFilial.Title[0].ToString();
                }
            }
            return prefix;
        }
        
        /// <summary>
        /// Возвращает список пользователей филиала, относящихся к разделу "Сотрудники офиса" и отмеченных как "Сотрудник, принимающий по договорам"
        /// </summary>
        /// <param name="filialId"> Идентификатор филиала</param>
        /// <returns> Список пользователей филиала</returns>
        public static List<Tortalor.Aquilon2.Core.User> GetSignUsers(long filialId)
        {
            List<Tortalor.Aquilon2.Core.User> signUsers = new List<Tortalor.Aquilon2.Core.User>();
            // Only users whose main branch resolves are considered, even if they are linked to the
            // branch only as an additional one.
            var users = Users.UserItemsFactory.Instance.GetUsers(true).Where(u => u.GetUserFilial() != null);

            foreach (Tortalor.Aquilon2.Core.User user in users)
            {
                // Assumes every user item has an "isDogovorUser" boolean property; if it is absent
                // or of another type, this throws.
                bool isSignUser = (user.GetItem().AliasProperties["isDogovorUser"] as Tortalor.Aquilon2.Core.BooleanProperty).TypedValue;

                if (isSignUser)
                {
                    Tortalor.Aquilon2.Core.Group filial = user.GetUserFilial();
                    List<long> additionalFilials = user.GetAdditionaFilials();

                    // A user matches through the main branch or through the list of additional
                    // branches.
                    if ((filial != null && filial.ID == filialId) || additionalFilials.Contains(filialId))
                    {
                        signUsers.Add(user);
                    }
                }
            }
            return signUsers;
        }

        /// <summary>
        /// Возвращает все филиалы
        /// </summary>
        /// <returns>Список филиалов</returns>
        public static List<Filial> GetAllFilials()
        {
            List<Filial> filials = new List<Filial>();
            // Loads all branch groups without the condition used in GetFilials, so inactive ones
            // are included; each Filial is built from its id.
            var filialGroups = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog).QueryGroups(0);
            foreach (var group in filialGroups.Values)
            {
                Filial filial = new Filial(group.ID);
                filials.Add(filial);
            }
            return filials;
        }

        /// <summary>
        /// Возвращает все действующие филиалы, отсортированные учетом флага SelectFilialsByAlfavit конфигурационного файла
        /// </summary>
        /// <returns>Список филиалов</returns>
        public static List<Filial> GetFilials()
        {
            List<Filial> filials = new List<Filial>();

            Tortalor.Aquilon2.Core.Query query = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog)
                .Condition(34L, 0);
                
            // Only the exact config value "1" sorts by title; anything else uses the default field
            // order.
            if (Config.SelectFilialsByAlfavit == "1")
            {
                query.OrderBy((Tortalor.Aquilon2.Core.DbItemField)((int)Tortalor.Aquilon2.Core.DbItemField.Title), 0);
            }
            else 
            {
                query.OrderBy(default(Tortalor.Aquilon2.Core.DbItemField), 0);
            }

            var filialGroups = query.QueryGroups(0);
            foreach (var group in filialGroups.Values)
            {
                Filial filial = new Filial(group.ID);
                filials.Add(filial);
            }
            return filials;
        }

        /// <summary>
        /// Возвращает группу филиала по его идентификатору
        /// </summary>
        /// <param name="id">идентификатор филиала</param>
        /// <returns>Группа филиала</returns>
        public static Tortalor.Aquilon2.Core.Group GetFilialGroup(long id)
        {
            Tortalor.Aquilon2.Core.Group filialGroup = new Tortalor.Aquilon2.Core.Group(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog, id);
            filialGroup.Select(Tortalor.Aquilon2.Core.LoadingType.Full);
            return filialGroup;
        }

        /// <summary>
        /// Возвращает список филиалов, у которых в качестве родительской группы задана указанная
        /// </summary>
        /// <param name="parentId">Идентификатор родительской группы</param>
        /// <returns>Список филиалов</returns>
        public static List<Filial> GetFilialsByParent(long parentId)
        {
            List<Filial> filials = new List<Filial>();
            // Scans every branch, inactive ones included.
            foreach (Filial filial in GetAllFilials())
            {
                if (filial.ParentFilialId == parentId)
                {
                    filials.Add(filial);
                }
            }
            return filials;
        }

        /// <summary>
        /// Возвращает список филиалов, относящихся к указанному региону
        /// </summary>
        /// <param name="region">Регион</param>
        /// <returns>Список филиалов</returns>
        public static List<Filial> GetFilialsByRegion(long region)
        {
            List<Filial> filials = new List<Filial>();
            // Unlike GetFilialsByParent, this scans only the branches returned by GetFilials.
            foreach (Filial filial in GetFilials())
            {
                if (filial.FilialRegion == region)
                {
                    filials.Add(filial);
                }
            }
            return filials;
        }

    }
}
