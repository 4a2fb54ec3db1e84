/*
 * Stores and reads named string settings under one fixed group in the dbinfo store. Every read and
 * write goes through TransactionHelper.InTransaction, passing on the caller's transaction when one
 * is given. SetValue reads the current value first to choose between insert and update.
 * GetLongValue and SetLongValue wrap the string calls and parse the result as a long.
 */
using Tortalor.Aquilon2.Core;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.String;

namespace DRADELIN.Base.DBMigrations
{
    public static class ConfigManager
    {
        private const string ConfigGroup = "DataMigrations";

        public static long? GetLongValue(string name, IDbTransaction transaction = null)
        {
            return Parsing.ParseLong(GetValue(name, transaction));
        }

        /// <summary>
        /// The value returned is the previous stored value parsed as a long, not the value just
        /// written.
        /// </summary>
        public static long? SetLongValue(string name, long value, IDbTransaction transaction = null)
        {
            return Parsing.ParseLong(SetValue(name, value.ToString(), transaction));
        }

        // Возвращает предыдущее значение, если его не было, то возвращает null
        public static string SetValue(string name, string value, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
                    {
                        // The read and the following write share transaction t, so the
                        // insert-or-update choice and the write happen together.
                        string oldValue = DbInfo.GetValue(ConfigGroup, name, t);               
                        // A null read means there is no row for this name yet, so the value has to
                        // be added rather than updated.
                        if (oldValue == null)
                        {//Инсерт
                            DbInfo.AddValue(ConfigGroup, name, value, t);
                        }
                        else
                        {//Апдейт
                            DbInfo.SetValue(ConfigGroup, name, value, t);
                        }
                        return oldValue;
                    }
            , transaction);

        }

        public static string GetValue(string name, IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
                    {
                        return DbInfo.GetValue(ConfigGroup, name, t);
                    }
            , transaction);
        }
    }
}
