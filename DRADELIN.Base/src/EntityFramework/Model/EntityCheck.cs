/*
 * Maps one check record to a table row for Entity Framework. The enum-typed and object-typed
 * properties are unmapped views over stored columns: the source type and check type are kept as
 * shorts, the TotalReport result as JSON text, and the search fields as a '|'-joined string. The
 * *Code columns identify a user, vehicle, client and contract. The matching getters load each of
 * these on first access through item factories and cache it on the instance, alongside the stored
 * *Name text.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Users;
using DRADELIN.Parser.Shared;

namespace DRADELIN.Base.EntityFramework.Model
{
  /// <summary>
  /// Запись проверки, основная таблица для проверок
  /// </summary>
  [Table("EntityCheck_EF")]
  public class EntityCheck
  {
    /// <summary>
    /// Stored as a short in the CheckSourceType column through CheckSourceTypeSh; values start at
    /// 0, so TotalReport is also the source of a newly created record.
    /// </summary>
    public enum CheckSourceTypeEnumeration
    {
      /// <summary>
      /// Источник проверки: "СПРАВКА ОРГАНОВ ГИБДД"
      /// </summary>
      TotalReport = 0,

      /// <summary>
      /// Источник проверки: "СЛЕЖЕНИЕ ЗА РФМ"
      /// </summary>
      RosFinMon,

      /// <summary>
      /// Источник проверки: "ПРОВЕРКА В НБКИ"
      /// </summary>
      Nbki

    }

    /// <summary>
    /// Идентификатор
    /// </summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("Id")]
    public long Id { get; set; }

    /// <summary>
    /// Источник проверки
    /// </summary>
    [NotMapped]
    public CheckSourceTypeEnumeration CheckSourceType
    {
      get
      {
        // The cast has no range check, so a stored value outside 0–2 becomes an unnamed enum
        // value, and every Is* property returns false for it.
        return (CheckSourceTypeEnumeration)CheckSourceTypeSh;
      }
      set
      {
        CheckSourceTypeSh = (short)value;
      }
    }

    /// <summary>
    /// Источник проверки
    /// </summary>
    [Column("CheckSourceType")]
    [Required]
    public short CheckSourceTypeSh { get; set; }

    /// <summary>
    /// Проверка по справке гибдд
    /// </summary>
    [NotMapped]
    public bool IsTotalReport
    {
      get
      {
        return CheckSourceType == CheckSourceTypeEnumeration.TotalReport;
      }
    }

    /// <summary>
    /// Тип проверки(для справки гибдд, в остальных случаях не используется и будет равно 0)
    /// </summary>
    [NotMapped]
    public CheckTypes TotalReportCheckType
    {
      get
      {
        // Precondition: CheckSourceType must be TotalReport, so assign it before this property;
        // for other sources CheckTypeSh stays 0.
        if (!IsTotalReport)
          throw new IncorectCheckSourceTypeException();
        return (CheckTypes)CheckTypeSh;
      }
      set
      {
        if (!IsTotalReport)
          throw new IncorectCheckSourceTypeException();
        CheckTypeSh = (short)value;
      }
    }

    /// <summary>
    /// Тип проверки(для справки гибдд, в остальных случаях не используется и будет равно 0)
    /// </summary>
    [Column("CheckType")]
    [Required]
    public short CheckTypeSh { get; set; }


    /// <summary>
    /// Результат проверки(для справки гибдд)
    /// </summary>
    [NotMapped]
    public CertInfo TotalReportCheckResult
    {
      get
      {
        if (!IsTotalReport)
          throw new IncorectCheckSourceTypeException();
        // The column holds CertInfo as JSON; null or empty text reads back as null, mirroring the
        // setter, which stores null as an empty string.
        return string.IsNullOrEmpty(CheckResultStr) ? null : JsonConvert.DeserializeObject<CertInfo>(CheckResultStr);
      }
      set
      {
        if (!IsTotalReport)
          throw new IncorectCheckSourceTypeException();
        CheckResultStr = value == null ? "" : JsonConvert.SerializeObject(value);
      }
    }

    /// <summary>
    /// Список полей, по которым можно было искать проверки
    /// </summary>
    [NotMapped]
    public List<string> SearchFields
    {
      // SearchInfo holds the values joined with '|'; splitting drops empty entries, and a null
      // column yields an empty list.
      get { return SearchInfo?.Split(new[]{'|' }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>(); }
      // Each value gets a leading '|', e.g. ["a","b"] becomes "|a|b", which the getter reads back
      // as ["a","b"]; an empty list gives "", null gives null, and a value containing '|' reads
      // back as several entries.
      set { SearchInfo = value!=null? value.Aggregate(new StringBuilder(), (a, v) => a.Append("|" + v)).ToString(): null; }
    }

    /// <summary>
    /// Проверка типа "СЛЕЖЕНИЕ ЗА РФМ"
    /// </summary>
    [NotMapped]
    public bool IsRosFinMon
    {
      get
      {
        return CheckSourceTypeEnumeration.RosFinMon == CheckSourceType;
      }
    }

    /// <summary>
    /// Проверка в НБКИ
    /// </summary>
    [NotMapped]
    public bool IsNbki
    {
      get
      {
        return CheckSourceTypeEnumeration.Nbki == CheckSourceType;
      }
    }

    [Column("CheckAuthorCode")]
    public long? CheckAuthorCode { get; set; }

    [Column("CheckAuthorName", TypeName = "varchar(MAX)")]
    public string CheckAuthorName { get; set; }

    [Column("CheckResult", TypeName = "varchar(MAX)")]
    public string CheckResultStr { get; set; }

    [Column("AutomobileCode")]
    public long? AutomobileCode { get; set; }

    [Column("AutomobileName", TypeName = "varchar(MAX)")]
    public string AutomobileName { get; set; }

    [Column("ClientCode")]
    public long? ClientCode { get; set; }

    [Column("ClientName", TypeName = "varchar(MAX)")]
    public string ClientName { get; set; }

    [Column("ContractCode")]
    public long? ContractCode { get; set; }

    [Column("ContractName", TypeName = "varchar(MAX)")]
    public string ContractName { get; set; }

    [Column("CheckDateTime")]
    [Required]
    public DateTime CheckDateTime { get; set; }

    [Column("SearchInfo", TypeName = "varchar(MAX)")]
    public string SearchInfo { get; set; }


    [NotMapped]
    private User _checkAuthor;
    [NotMapped]
    public User CheckAuthor
    {
      get
      {
        // Loads the user once, only for a positive code, and caches it in _checkAuthor; with a
        // null or non-positive code the property returns the cached field, which is null unless it
        // was loaded before.
        if (CheckAuthorCode != null && 0 < CheckAuthorCode && _checkAuthor == null)
          _checkAuthor = UserItemsFactory.Instance.GetUser(CheckAuthorCode.Value, false, (IDbTransaction)null);
        return _checkAuthor;
      }
    }

    [NotMapped]
    private AutoInfo _automobile;
    [NotMapped]
    public AutoInfo Automobile
    {
      get
      {
        // Same load-once-and-cache pattern as CheckAuthor, keyed by AutomobileCode.
        if (AutomobileCode != null && 0 < AutomobileCode && _automobile == null)
          _automobile = new VehicleItemsFactory().GetById(AutomobileCode.Value, null);
        return _automobile;
      }
    }

    [NotMapped]
    private ClientInfo _client;
    [NotMapped]
    public ClientInfo Client
    {
      get
      {
        // Same load-once-and-cache pattern as CheckAuthor, keyed by ClientCode.
        if (ClientCode != null && 0 < ClientCode && _client == null)
          _client = new ClientItemsFactory().GetById(ClientCode.Value, null);
        return _client;
      }
    }

    [NotMapped]
    private BaseDogovor _contract;
    [NotMapped]
    public BaseDogovor Contract
    {
      get
      {
        // Same load-once-and-cache pattern as CheckAuthor, keyed by ContractCode.
        if (ContractCode != null && 0 < ContractCode && _contract == null)
          _contract = new ContractItemsFactory().GetById(ContractCode.Value, null);
        return _contract;
      }
    }

    [NotMapped]
    public class IncorectCheckSourceTypeException : Exception
    {
      public IncorectCheckSourceTypeException()
      {
      }

      public IncorectCheckSourceTypeException(string message) : base(message)
      {
      }

      public IncorectCheckSourceTypeException(string message, Exception innerException) : base(message, innerException)
      {
      }

      protected IncorectCheckSourceTypeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
      {
      }
    }
  }
}
