/*
 * An index-creation contract: it takes a table name plus one name and bool pair per field.
 */
using System.Collections.Generic;

namespace Tortalor.Aquilon2.Core
{
    public interface IDBManager
    {
        void CreateIndex(string tableName, params KeyValuePair<string, bool>[] fields);
    }
}
