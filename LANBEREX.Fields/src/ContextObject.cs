using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANBEREX.Fields
{
    /// <summary>
    /// The container for passing context into field evaluation.
    /// </summary>
    public class ContextObject
    {
        // «Целевой» объект
        public object ObjectValue;
        // Identity «целевого» объекта
        public string ObjectId = "";
        // Номер «целевого» объекта
        public string ObjectNumber = "";
        // Тип «целевого» объекта
        public string ObjectType = "";
        // Аутентифицированный пользователь
        public string CurrentUserFio = "";
        // Идентификатор аутентифицированного пользователя
        public string CurrentUserId = "";
        // Группы полей
        public List<FieldGroup> Groups = new List<FieldGroup>();
    }
}
