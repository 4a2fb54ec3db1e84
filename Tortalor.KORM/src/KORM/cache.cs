/*
 * Declares three cache classes that have no members and no behaviour yet.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Tortalor.KORM
{
    public class StrongCache
    {
    }

    public class WeakCache
    {
    }

    public class SmartCache
    {
    }
}
