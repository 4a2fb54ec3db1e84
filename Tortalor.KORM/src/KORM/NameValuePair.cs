/*
 * Holds one name and an untyped value in public mutable fields. The parameterless constructor
 * leaves both null until they are set.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Tortalor.KORM
{
    public class NameValuePair
    {
        public string Name;

        public object Value;

        public NameValuePair()
        {
        }

        public NameValuePair(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
