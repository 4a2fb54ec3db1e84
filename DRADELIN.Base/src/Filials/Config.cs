/*
 * Loads filial settings and rebuilds two static lookup tables. Every filial returned by
 * FilialsFactory.GetFilials goes into FilialsBuffer, keyed by its ID. Every row in groups_1 whose
 * parentId is a filial ID goes into FilialsParentList, mapping that child group ID to its filial.
 * A filial whose settings have no AviableCompaniesIds list gets one built from its individual
 * company ids, and it is saved before it is buffered. Init must run before either dictionary is
 * read, and it returns true only when no error text was collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Filials
{
    /// <summary>
    /// Конфиг для работы с филиалами
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Буффер филиала
        /// ID филиала - Филиал
        /// </summary>
        public static Dictionary<long, Filial> FilialsBuffer = new Dictionary<long, Filial>();

        /// <summary>
        /// Буффер группы - родитель - Филиал
        /// ID группы из таблицы фукнций морфии - Филиал
        /// </summary>
        public static Dictionary<long, Filial> FilialsParentList = new Dictionary<long, Filial>();

        /// <summary>
        /// Сортировка выбора филиала в комбо в алфавитном порядке
        /// </summary>
        public static string SelectFilialsByAlfavit = "0";

        /// <summary>
        /// Сортировка списка пользователей по фио
        /// </summary>
        public static string SortUsersByFio = "";

        /// <summary>
        /// Инициализация конфига
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool Init(out string error)
        {
            error = "";
            if (!DRADELIN.Base.Config.InitConfigurationValue("SelectFilialsByAlfavit", out SelectFilialsByAlfavit, "0", out error))
                error += error + "\r\n";
            if (!DRADELIN.Base.Config.InitConfigurationValue("SortUsersByFio", out SortUsersByFio, "0", out error))
                error += error + "\r\n";
            // Fresh dictionaries are assigned instead of clearing the old ones, so a repeated Init
            // starts empty while any reference taken earlier keeps the old contents.
            FilialsParentList = new Dictionary<long, Filial>();
            FilialsBuffer = new Dictionary<long, Filial>();

            var allFilialGroups = FilialsFactory.GetFilials();
            foreach (var f in allFilialGroups)
            {
                // Only a null list is backfilled; once a list has been stored, later runs do not
                // rebuild it from the company ids.
                if (f.AdditionalSettings.AviableCompaniesIds == null)
                {
                    var val = new List<long>();
                    // Only positive ids are taken: Bilet 5, Salon 5 and MFO 7 give [5, 5, 7],
                    // which Distinct reduces to [5, 7].
                    if (f.AdditionalSettings.Bilet_Company_Id > 0) val.Add(f.AdditionalSettings.Bilet_Company_Id);
                    if (f.AdditionalSettings.Bilet2_Company_Id > 0) val.Add(f.AdditionalSettings.Bilet2_Company_Id);
                    if (f.AdditionalSettings.Salon_Company_Id > 0) val.Add(f.AdditionalSettings.Salon_Company_Id);
                    if (f.AdditionalSettings.Salon_Pts_Company_Id > 0)
                        val.Add(f.AdditionalSettings.Salon_Pts_Company_Id);
                    if (f.AdditionalSettings.MFO_Company_Id > 0) val.Add(f.AdditionalSettings.MFO_Company_Id);
                    if (f.AdditionalSettings.MFO_Pts_Company_Id > 0) val.Add(f.AdditionalSettings.MFO_Pts_Company_Id);
                    if (f.AdditionalSettings.Realization_Company_Id > 0)
                        val.Add(f.AdditionalSettings.Realization_Company_Id);
                    // --- удаляем дубликаты
                    val = val.Distinct().ToList();
                    f.AdditionalSettings.AviableCompaniesIds = val;
                    // Each backfilled filial is saved in its own transaction, and Filial.Update
                    // writes the cached settings, including the new list, back into the group as
                    // JSON.
                    TransactionHelper.InTransaction(t => { f.Update(t); });
                }

                // Dictionary.Add throws on a repeated filial ID, and this loop sits outside the
                // try block below.
                FilialsBuffer.Add(f.ID, f);
            }

            // An empty list replaces any earlier error text rather than adding to it.
            if (FilialsBuffer.Values.Count == 0)
                error = "empty filial list";

            if (!String.IsNullOrEmpty(error))
                error = "Филиалы:" + error;
            try
            {
                // The filial IDs are joined with commas, so IDs 3 and 8 give "parentId in (3,8)".
                var query =
                    $"select id, parentId from groups_1 where parentId in ({String.Join(",", FilialsBuffer.Values.Select(x => x.ID))})";
                TransactionHelper.InTransaction(t =>
                {
                    var cmd = new SqlCommand(query, t.Connection as SqlConnection)
                    {
                        Transaction = t as SqlTransaction
                    };
                    SqlDataReader dr = cmd.ExecuteReader();
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            long child = Convert.ToInt64(dr[0]);
                            long parentId = Convert.ToInt64(dr[1]);
                            // A child row whose parent is not in the buffer throws, and the catch
                            // below turns that into the returned error.
                            Filial reg = FilialsBuffer.Values.FirstOrDefault(x => x.ID == parentId);
                            if (reg == null) throw new Exception("не удалось идентифицировать филиал по коду дочерней группы");
                            FilialsParentList.Add(child, reg);
                        }
                    }

                    dr.Close();
                });
            }
            catch (Exception ex)
            {
                // Any exception from the query block, including a repeated child ID in
                // FilialsParentList.Add, replaces the whole error text with its message.
                error = ex.Message;
            }


            return String.IsNullOrEmpty(error);
        }
    }
}
