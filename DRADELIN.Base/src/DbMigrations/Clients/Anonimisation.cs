/*
 * Rewrites personal data in place for phone calls, SMS records and clients by passing names,
 * company names and phone numbers through a Shuffler. Every step has the same shape: load records,
 * shuffle each value, and write it back through the factory or Update. A fixed phone number is
 * skipped everywhere. For clients, the shuffled phones are also written as JSON into matching
 * Items_14 rows in the same transaction. The remaining helpers rewrite contact-person entries and
 * task descriptions that mention a client.
 */
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using App = System.Windows.Forms.Application;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.String;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.IntegrationData.Clients;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using OBBELOR.Libs;
using DRADELIN.Base.Common.Utils.FrameworkExtensions;
using DRADELIN.Phone;

namespace DRADELIN.Base.DBMigrations.Clients
{
  public static class Anonimisation
  {
    public static void ShufflePhoneCalls()
    {
      var shuffler = new Shuffler();

      var factory = new PhoneCallsItemsFactory();

      var filter = factory.NewFilter;

      // Only the first 1000 calls by id are loaded, so one run covers at most that many rows.
      filter.Take = 1000;
      filter.OrderQuery = "order by id";
      var all = factory.GetByFilter(filter);
      foreach (var phoneCall in all)
      {

        var number = phoneCall.GetExternalNumber().ToClearingNumber() ?? "";

        if (number == "79990000000")
        {
          continue;
        }

        // Numbers longer than ten characters pass their last ten positions as start and length. An
        // 11-digit number gives start 1 and length 10. Shorter ones pass 0 and 0, and the SMS and
        // client phone steps use the same split.
        if (number.Length > 10)
        {
          number = shuffler.ShuffleString(number, number.Length - 10, 10);
        }
        else
        {
          number = shuffler.ShuffleString(number, 0, 0);
        }

        // Only In and Out calls are rewritten, on the from side and the to side respectively. Any
        // other direction is left unmodified.
        switch (phoneCall.CallDirection)
        {
          case MangoCalls.Common.CallDirections.In:
            phoneCall.FromNumberClearing = number;
            var from = phoneCall.FromNumberRecord;
            if (from != null)
            {
              from.OriginalNumber = number;
              // The edited record is assigned back through the property setter so the new number
              // is stored with the call.
              phoneCall.FromNumberRecord = from;
            }
            factory.Modify(phoneCall);
            break;
          case MangoCalls.Common.CallDirections.Out:
            phoneCall.ToNumberClearing = number;
            var to = phoneCall.ToNumberRecord;
            if (to != null)
            {
              to.OriginalNumber = number;
              phoneCall.ToNumberRecord = to;
            }
            factory.Modify(phoneCall);
            break;
          default:
            break;
        }
      }

    }

    public static void ShuffleSmses()
    {
      var shuffler = new Shuffler();

      var factory = new DRADELIN.Base.Smses.SmsTaskItemsFactory();

      // No transaction is used here. Each SMS is saved on its own, and the first failed Update
      // throws and leaves the rest unprocessed.
      var all = factory.GetAll(null);

      foreach (var sms in all)
      {
        var number = sms.Phone ?? "";

        if (number == "79990000000")
        {
          continue;
        }

        if (number.Length > 10)
        {
          number = shuffler.ShuffleString(number, number.Length - 10, 10);
        }
        else
        {
          number = shuffler.ShuffleString(number, 0, 0);
        }

        sms.Phone = number;

        // ReSharper disable once AssignNullToNotNullAttribute
        if (!sms.Update(null))
        {
          throw new Exception("!sms.Update()");
        }
      }
    }

    public static void ShuffleClients()
    {

      var shuffler = new Shuffler();

      var factory = new ClientItemsFactory();

      // All clients are shuffled and saved inside one transaction, which is not linked to any
      // outer transaction.
      TransactionHelper.InTransaction((t) =>
      {
        var all = factory.GetAll(t);
        
        foreach (var client in all)
        {

          // The FIO and phones go in as CloneSelf results, and the returned objects are assigned
          // back to the client.
          client.FIO = ShuffleFio(client.FIO.CloneSelf(), shuffler);

          client.CompanyName = shuffler.ShuffleString(client.CompanyName ?? "", 0, 0);

          client.Phones = ShufflePhones(client.Phones.CloneSelf(), shuffler);

          factory.Modify(client, t);

          // This runs after Modify, in the same transaction, with the phones just shuffled.
          FixRequestsPhones(client.ID, client.Phones, t);

        }
      });
    }

    static Fio ShuffleFio(Fio fio, Shuffler shuffler)
    {
      // A client whose trimmed last name equals this fixed literal keeps its FIO unchanged.
      if ("Тестов" == fio.LastName?.Trim()) return fio;

      fio.FirstName = shuffler.ShuffleString(fio.FirstName ?? "",0,0).SameCase(fio.FirstName);
      fio.LastName = shuffler.ShuffleString(fio.LastName ?? "", 0, 0).SameCase(fio.LastName);
      fio.MiddleName = shuffler.ShuffleString(fio.MiddleName ?? "", 0, 0).SameCase(fio.MiddleName);
      // Source is rebuilt as last, first and middle name from the shuffled parts, and Result is
      // set equal to it.
      fio.Source = fio.LastName + " " + fio.FirstName + " " + fio.MiddleName;
      fio.Result = fio.Source;


      // The declined forms are shuffled independently, so they no longer match the shuffled
      // Result.
      fio.ResultGenitive = shuffler.ShuffleString(fio.ResultGenitive, 0, 0).SameCase(fio.ResultGenitive);
      fio.ResultDative = shuffler.ShuffleString(fio.ResultDative, 0, 0).SameCase(fio.ResultDative);
      fio.ResultAblative = shuffler.ShuffleString(fio.ResultAblative, 0, 0).SameCase(fio.ResultAblative);

      return fio;
    }

    static Phones ShufflePhones(Phones phones, Shuffler shuffler)
    {
      // The phones are changed in place, and the same object is returned. An empty ClearingPhone
      // sets OriginalPhone to "", while the fixed number is skipped and its OriginalPhone is left
      // as it was.
      foreach (var phone in phones.List)
      {
        var number = phone.ClearingPhone ?? "";


        if (number == "79990000000")
        {
          continue;
        }

        if (!string.IsNullOrEmpty(number))
        {
          if (number.Length > 10)
          {
            number = shuffler.ShuffleString(number, number.Length - 10, 10);
          }
          else
          {
            number = shuffler.ShuffleString(number, 0, 0);
          }
        }

        phone.OriginalPhone = number;
      }

      return phones;


    }

    static void FixRequestsPhones(long clientId, Phones phones, IDbTransaction transaction)
    {
      // Every Items_14 row whose Property_1_23 equals the client id gets the whole Phones object
      // serialized as JSON in Property_1_5.
      using (var cmd = new SqlCommand("update Items_14 set Property_1_5 = @phones where Property_1_23 = @clientId", transaction.Connection as SqlConnection, transaction as SqlTransaction))
      {
        cmd.Parameters.AddWithValue("@phones", JsonConvert.SerializeObject(phones));
        cmd.Parameters.AddWithValue("@clientId", clientId);
        cmd.ExecuteNonQuery();
      }
    }

    static void FixContactPersons(long clientId, string name, PhoneInfo phone, IDbTransaction transaction)
    {
      var query = new Query();

      query.ThrowExceptions = true;
      query.Transaction = transaction;
      query.CatalogID = ClientItemsFactory.ClientsTableId;
      query.CurrentLanguage = ContentLanguage.GetDefaultFromDB(transaction);

      // The LIKE pattern matches the client code followed by a comma inside the serialized
      // ContactPersons. That trailing comma keeps id 12 from matching an entry with code 123.
      var clients = ClientItemsFactory.GetClients(query.Condition("ContactPersons", SearchSign.LIKE, $"%\"ClientCode\":{clientId},%"));

      foreach (var client in clients)
      {
        var copy = client.ContactPersons.CloneSelf<ContactPersons>();


        // Only entries for this client are renamed and given the new first phone. The copy is then
        // assigned back and saved, and a failed Update throws.
        foreach (var item in copy.List.Where(cp => cp.ClientCode == clientId))
        {
          item.ClientName = name;
          item.FirstPhone = phone;
        }

        client.ContactPersons = copy;

        if (!client.Update(transaction))
        {
          throw new Exception("cp fail");
        }
      }

    }

    static void FixTaskDescriptions(string oldName, string newName, IDbTransaction transaction)
    {
      // An empty oldName would make the pattern "%%" and match every task, so the method returns
      // early.
      if (string.IsNullOrEmpty(oldName)) return;

      var taskIdWithOldName = new Dictionary<long, string>();
      
      using (var cmd = new SqlCommand("select Id, CommonDescription from BusinessTask where [CommonDescription] like @oldTitle", transaction.Connection as SqlConnection, transaction as SqlTransaction))
      { 

        cmd.Parameters.AddWithValue("@oldTitle", "%" + oldName + "%");
        using (var reader = cmd.ExecuteReader())
        {
          while (reader.Read())
          {
            taskIdWithOldName.Add(Convert.ToInt64(reader["Id"]), reader["CommonDescription"].ToString());
          }

          // The rows are read fully and the reader is closed before any update runs on the same
          // connection.
          reader.Close();
        }
      }

      foreach (var taskWithOldName in taskIdWithOldName)
      {
        using (var cmd = new SqlCommand("update BusinessTask set CommonDescription = @newDesc where Id = @taskId", transaction.Connection as SqlConnection, transaction as SqlTransaction))
        {
          // String.Replace is ordinal and case-sensitive. A row matched by LIKE under a
          // case-insensitive collation can therefore come out unchanged.
          cmd.Parameters.AddWithValue("@newDesc", taskWithOldName.Value.Replace(oldName, newName));
          cmd.Parameters.AddWithValue("@taskId", taskWithOldName.Key);
          cmd.ExecuteNonQuery();
        }
      }


    }

  }
}
