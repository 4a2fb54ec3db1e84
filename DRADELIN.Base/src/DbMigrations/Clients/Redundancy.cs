/*
 * Fills denormalised client columns from data the clients already hold: a web UI integration code,
 * leaving and registration cities, and a year-less birthday. Each step runs inside
 * TransactionHelper.InTransaction with an optional outer transaction. Clients are selected by
 * query or filter and saved one by one with Update, Modify or RecalcDependentFields.
 */
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.IntegrationData.Clients;

namespace DRADELIN.Base.DBMigrations.Clients
{
  public static class Redundancy
  {

    /// <summary>
    /// Добавление колонки WebUiIdRedundancy "Веб-клиент"
    /// </summary>
    public static void IntroducePhonesRedundancy(IDbTransaction transaction = null)
    {

      TransactionHelper.InTransaction((t) =>
      {
        var query = new Query();
        query.CurrentLanguage = ContentLanguage.GetDefaultFromDB(t);
        query.CatalogID = ClientItemsFactory.ClientsTableId;
        query.ThrowExceptions = true;
        query.Transaction = t;

        // Only clients whose WebUiIdRedundancy is empty are loaded. A false Update throws "FAIL",
        // which ends the lambda on that client.
        var clients = ClientItemsFactory.GetClients(query.Condition("WebUiIdRedundancy", SearchSign.Equal, ""));

        foreach (var client in clients)
        {
          client.WebUiIntegrationCodeRedundancy = ClientWebUiIntegrationDataManager
            .Instance
            .GetOrCreateCode(client.ID, t);
          if (!client.Update(t)) throw new Exception("FAIL");
        }

      }, transaction);
    }

    /// <summary>
    /// Добавление колонок CityOfLeaving "Город выезда" и CityOfRegistration "Город прописки"
    /// </summary>
    public static void IntroduceCitiesRedundancy(IDbTransaction transaction = null)
    {

      TransactionHelper.InTransaction((t) =>
      {
        var clientItemsFactory = new ClientItemsFactory();

        var filter = clientItemsFactory.CreateNewFilter();
        // The two Or conditions select clients with a non-empty LeavingPlace or a non-empty
        // property 26.
        filter = filter.Or().Condition("LeavingPlace", SearchSign.NotEqual, "");
        filter = filter.Or().Condition(26, SearchSign.NotEqual, "");
        var clients = clientItemsFactory.GetByFilter(filter, t);

        foreach (var client in clients)
        {
          client.CityOfLeaving = client.LeavingPlaceValue.City ?? "";
          client.CityOfRegistration = client.AddressValue.City ?? "";
          // A client whose leaving and registration cities both come out empty is not saved.
          if (string.IsNullOrEmpty(client.CityOfLeaving) && string.IsNullOrEmpty(client.CityOfRegistration))
            continue;
          
          clientItemsFactory.Modify(client,t);
        }

      }, transaction);

    } // IntroduceCitiesRedundancy

    #region IntroduceContractDatesRedundancy

    public static void IntroduceContractDatesRedundancy(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction(t =>
      {
        var clientItemsFactory = new ClientItemsFactory();

        var clients = clientItemsFactory.GetAll(t);

        foreach (var client in clients)
        {
       
          bool needModify = false;
          
          if (client.Birthday != DateTime2.MinSystemDate)
          {
            // The year is fixed at MaxSystemDate.Year - 2, so only month and day vary. Sorting or
            // comparing on this field therefore follows the calendar day alone.
            client.BirthdayWithoutYear = new DateTime(DateTime2.MaxSystemDate.Year - 2, client.Birthday.Month, client.Birthday.Day);
            needModify = true;
          }

          
          // A client with contracts takes the RecalcDependentFields path instead of Modify. Modify
          // runs only for clients with no contracts and a set birthday.
          if (client.CountContracts > 0)
          {
            client.RecalcDependentFields(t);
          }
          else if (needModify)
          {
            clientItemsFactory.Modify(client,t);
          }

          

        }

      }, transaction);


      }

    #endregion

    #region FixBirthDay

    public static void FixBirthDay(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction(t =>
      {
        var clientItemsFactory = new ClientItemsFactory();
        var query = clientItemsFactory.CreateNewFilter();
        // Property 8 is filtered against MinSystemDate. Every matching client gets the same
        // fixed-year value as in IntroduceContractDatesRedundancy and is saved without further
        // checks.
        query.Condition(8, SearchSign.NotEqual, DateTime2.MinSystemDate);
        var clients = clientItemsFactory.GetByFilter(query, t);

        foreach (var client in clients)
        {
          client.BirthdayWithoutYear = new DateTime(DateTime2.MaxSystemDate.Year - 2, client.Birthday.Month, client.Birthday.Day);
          clientItemsFactory.Modify(client, t);
        }

      }, transaction);
    }

    public static void FixClientBirthDayWithowtYear(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction(t =>
      {
      }, transaction);
    }

    #endregion FixBirthDay

  }
}
