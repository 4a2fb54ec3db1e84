/*
 * Extension methods that map client data between domain types (Fio, IPassport, ClientInfo and the
 * client enums) and the JSON-RPC DTO types. Names, passports and enums map in both directions,
 * while ClientInfo maps only to ClientDto. The name, passport and ClientInfo converters return
 * null for null input. The enum converters map their listed values and send every other value to a
 * default. ToDto builds a ClientDto by applying the other converters to the parts of a ClientInfo.
 */
using System;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Model.Clients;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.DtoHelpers
{
  public static class ClientHelpers
  {
    public static ClientName ToClientName(this Fio instance)
    {
      if (instance == null) return null;

      // Result falls back to Source when the Fio has no result text.
      return new ClientName
             {
               FirstName = instance.FirstName,
               LastName = instance.LastName,
               Patronimic = instance.MiddleName,
               Result = instance.Result ?? instance.Source,
             };
    }

    public static Fio ToFio(this ClientName instance)
    {
      if (instance == null) return null;

      // Both Source and Result take the DTO's Result, and recognition is set to None. Example: a
      // Fio with Result null and Source X becomes a ClientName with Result X, then a Fio with
      // Source and Result both X.
      return new Fio
             {
               FirstName = instance.FirstName,
               LastName = instance.LastName,
               MiddleName = instance.Patronimic,
               Source = instance.Result,
               Result = instance.Result,
               RecognitionResult = DaData.RecognitionResult.None,
             };
    }

    public static ClientPassport ToClientPassport(this IPassport instance)
    {
      if (instance == null) return null;

      DateTime? issueDate = null;
      var registryDate = instance.RegistryDate;
      // A registry date at or below MinSystemDate leaves IssueDate null.
      if (OBBELOR.Libs.DateTime2.MinSystemDate < registryDate) issueDate = registryDate;

      // Series is filled only when the instance is a Passport; other IPassport kinds give an empty
      // series.
      return new ClientPassport
             {
               Citizenship = instance.Citizenship,
               Series = (instance as Passport)?.Series ?? "",
               Number = instance.Number,
               IssueDate = issueDate
             };
    }

    public static IPassport ToPassport(this ClientPassport instance)
    {
      if (instance == null) return null;

      // A citizenship equal to the default, ignoring case, yields a PassportFull; any other value
      // yields a PassportForegin.
      if (string.Equals(Passport.GetDefaultCitizenShip(), instance.Citizenship, StringComparison.InvariantCultureIgnoreCase))
        return new PassportFull
               {
                 Series = instance.Series ?? "",
                 Number = instance.Number,
                 IssuedDate = instance.IssueDate ?? OBBELOR.Libs.DateTime2.MinSystemDate,
               };
      // Series and number are joined into one number: series AB with number 123 gives AB123, and a
      // null series gives 123. A missing issue date becomes MinSystemDate in both branches.
      return new PassportForegin
             {
               Citizenship = instance.Citizenship,
               Number = instance.Series + instance.Number,
               RegistryDate = instance.IssueDate ?? OBBELOR.Libs.DateTime2.MinSystemDate,
             };
    }

    public static ClientTypes ToClientTypes(this ClientObjectTypes instance)
    {
      switch (instance)
      {
        case ClientObjectTypes.Contractor:
          return ClientTypes.ContrAgent;

        default:
          return ClientTypes.Contact;
      }
    }

    public static ClientObjectTypes ToClientObjectTypes(this ClientTypes instance)
    {
      switch (instance)
      {
        case ClientTypes.ContrAgent:
          return ClientObjectTypes.Contractor;

        default:
          return ClientObjectTypes.Contact;
      }
    }

    public static ClientLegalTypes ToClientLegalTypes(this ClientLegalStatusTypes instance)
    {
      // Individual maps to Entrepreneur, and the inverse below maps it back; any value other than
      // Legal or Individual becomes Person.
      switch (instance)
      {
        case ClientLegalStatusTypes.Legal:
          return ClientLegalTypes.Legal;

        case ClientLegalStatusTypes.Individual:
          return ClientLegalTypes.Entrepreneur;

        default:
          return ClientLegalTypes.Person;
      }
    }

    public static ClientLegalStatusTypes ToClientLegalStatusTypes(this ClientLegalTypes instance)
    {
      switch (instance)
      {
        case ClientLegalTypes.Legal:
          return ClientLegalStatusTypes.Legal;

        case ClientLegalTypes.Entrepreneur:
          return ClientLegalStatusTypes.Individual;

        default:
          return ClientLegalStatusTypes.Person;
      }
    }


    public static ClientDto ToDto(this ClientInfo instance)
    {
      if (instance == null) return null;

      // The OGRN depends on legal type: OgrnIp for an entrepreneur, CompanyOgrn for a legal
      // entity, and null for a person.
      string ogrn = null;
      var inn = instance.INN;

      var legalType = instance.ClientLegalStatus.ToClientLegalTypes();
      if (legalType == ClientLegalTypes.Entrepreneur)
      {
        ogrn = instance.OgrnIp;
      }
      else if(legalType == ClientLegalTypes.Legal)
      {
        ogrn = instance.CompanyOgrn;
      }

      // Missing addresses become empty strings, and a null FIO gives a null Name and Unknown
      // gender. Phones is a deferred LINQ sequence over cleaned numbers with empty ones dropped;
      // it is evaluated when enumerated.
      return new ClientDto
             {
               ClientType = instance.ClientObjectType.ToClientTypes(),
               ClientLegalType = instance.ClientLegalStatus.ToClientLegalTypes(),
               Name = instance.FIO.ToClientName(),
               Passport = instance.MainPassport.ToClientPassport(),
               BirthDate = instance.Birthday,
               RAddress = instance.AddressValue?.DisplayAddress ?? "",
               LAddress = instance.LeavingPlaceValue?.DisplayAddress ?? "",
               Inn = inn,
               Ogrn = ogrn,
               CompanyName = instance.CompanyName,
               IntegrationId = instance.WebUiIntegrationCodeRedundancy,
               Phones = instance.Phones.List.Select(p => p.ClearingPhone).Where(p => !string.IsNullOrEmpty(p)),
               MainPhoneIndex = instance.Phones.MainIndex,
               NotificationPhoneIndex = instance.Phones.NotificationIndex,
               Discount = instance.Discount,
               TotalBalanceSumSt = instance.TotalBalanceSumSt,
               ClientAccountBalanceSumSt = instance.ClientAccountBalanceSumSt,
               ClientBonusesBalanceSumSt = instance.ClientBonusesBalanceSumSt,
               OperationBalanceSumSt = instance.OperationBalanceSumSt,
               DebitorString = instance.DebitorString,
               Gender = (int)(instance.FIO?.Gender ?? Gender.Unknown),
               CodeWord = instance.CodeWord,
               MessageDeliveryType = instance.MessageDeliveryType,
               BonusCard = instance.BonusCard,
               ClientCategory = instance.ClientCategory
             };
    }
  }
}
