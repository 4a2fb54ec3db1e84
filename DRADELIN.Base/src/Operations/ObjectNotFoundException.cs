using System;

namespace DRADELIN.Base
{
    /// <summary>
    /// Объект заданного типа с заданным идентификатором не найден
    /// </summary>
    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string objectType, string objectId)
            : base("объект " + objectType + " с идентификатором " + objectId + " не найден")
        {
            ObjectType = objectType;
            ObjectId = objectId;
        }

        public string ObjectType { get; }

        public string ObjectId { get; }
    }
}
