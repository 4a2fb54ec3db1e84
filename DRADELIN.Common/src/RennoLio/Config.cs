/*
 * Turns string settings of the class into typed values (a flag, a collateral type list, a cached
 * day count and a date). It also has a private routine that works inside one transaction. That
 * routine looks up the database column behind entity 16's LastGraphPayment property and widens it
 * to varchar(max) when it is still a bounded varchar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;
using RennoLio;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using System.Data.SqlClient;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Collaterals;

namespace RennoLio
{
    public partial class Config
    {
        public static bool IsInstallmentConfig
        {
            get
            {
                // Only the exact string "1" gives true, so "true", " 1" or null give false.
                if (IsInstallmentConfigValue == "1")
                    return (true);
                else
                    return (false);
            }
        }

        public static List<CollateralTypes> AviableCollateralTypes
        {
            get
            {
                // Empty entries are dropped and duplicates removed before the cast, so "3,,5,3"
                // yields [3, 5]. Numbers are cast to the enum without checking that they are
                // defined.
                if (!string.IsNullOrEmpty(AviableCollateralTypesValue))
                    return (AviableCollateralTypesValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => CommonTools.GetInt(x, 0)).Distinct().ToArray().Select(x => (CollateralTypes)(x)).ToList());
                else
                    return (new List<CollateralTypes>());
            }
        }

        public static int HiliteDogovorDaysCount
        {
            get
            {
                // The value -1 means not yet computed. The first read stores the parsed value, or
                // 0 for a missing or non-numeric setting, and later changes to HiliteDogovorDays
                // are never seen.
                if (_hiliteDogovorDaysCount == -1)
                {
                    if (!string.IsNullOrEmpty(HiliteDogovorDays))
                    {
                        if (!int.TryParse(HiliteDogovorDays, out _hiliteDogovorDaysCount))
                            _hiliteDogovorDaysCount = 0;
                    }
                    else
                        _hiliteDogovorDaysCount = 0;
                }

                return (_hiliteDogovorDaysCount);
            }
        }

        public static DateTime SalonInSummPlusPaysDate
        {
            get
            {
                return (CommonTools.GetDate(SalonInSummPlusPaysDateString, false, ""));
            }
        }
        
        private static bool FixColumn_PreviousRefuseState()
        {
            bool result = false;

            // The delegate sets the captured result, so false comes back when the property or a
            // varchar column is not found.
            TransactionHelper.InTransaction(delegate(IDbTransaction t)
            {
                /////////////////////////////////////////////////////////////////////////
                // Меняем тип колонки LastGraphPayment в сущности Договор
                /////////////////////////////////////////////////////////////////////////

                long id = CoreValues.GetPropertyId(16L, "LastGraphPayment");
                if(id <= 0)
                    return;

                String sql = "SELECT DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'items_16' AND COLUMN_NAME = @columnName";

                SqlCommand cmd = new SqlCommand(sql, t.Connection as SqlConnection);
                cmd.Transaction = t as SqlTransaction;
                // Property id 42, for example, gives column property_1_42 in table items_16.
                cmd.Parameters.AddWithValue("@columnName", "property_1_" + id);
                SqlDataReader rdr = cmd.ExecuteReader();

                String dType = "";
                String dLength = "";
                if (rdr.HasRows)
                {
                    // If several rows come back, the last one wins.
                    while (rdr.Read())
                    {
                        dType = rdr[0].ToString();
                        dLength = rdr[1].ToString();
                    }
                }
                // The reader is closed so the connection is free for the ALTER that follows.
                rdr.Close();

                if (!string.IsNullOrEmpty(dType) && dType.ToLower() == "varchar")
                {
                    // INFORMATION_SCHEMA reports -1 for varchar(max), so only a bounded column is
                    // altered. An already widened column still counts as success.
                    if (dLength.ToLower() != "-1")
                    {
                        CoreValues.ExecFix_VARCHAR_MAX_Column(16L, id, t);
                        result = true;
                    }
                    else
                        result = true;
                }
            }, null);

            return (result);
        }
    }
}
