/*
 * JSON shape of one recorded body damage, serialized with Newtonsoft.Json. Several properties map
 * to differently named keys, for example DetailCode to "itemId", DamageTypeName to
 * "DamageTypeOther" and Images to "Photos". Renaming a JsonProperty key changes the wire format.
 */
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.Transactions;
using System.Data.SqlClient;
using Newtonsoft.Json;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.AutoDamages
{
   public class AutoDamageDto
   {
      [JsonProperty("StringNumber")]
      public long StringNumber
      {
         get;
         set;
      }

      [JsonProperty("ID")]
      public long ID
      {
         get;
         set;
      }

      [JsonProperty("x")]
      public long X
      {
         get;
         set;
      }

      [JsonProperty("y")]
      public long Y
      {
         get;
         set;
      }

      [JsonProperty("DamageType")]
      public string DamageTypeCode
      {
         get;
         set;
      }

      [JsonProperty("DamageTypeOther")]
      public string DamageTypeName
      {
         get;
         set;
      }

      [JsonProperty("RepairType")]
      public string RepairTypeCode
      {
         get;
         set;
      }

      [JsonProperty("RepairTypeOther")]
      public string RepairTypeName
      {
         get;
         set;
      }

      [JsonProperty("Comment")]
      public string Comment
      {
         get;
         set;
      }

      [JsonProperty("itemId")]
      public string DetailCode
      {
         get;
         set;
      }

      [JsonProperty("DisableRemove")]
      public bool DisableRemove
      {
         get;
         set;
      }

      [JsonProperty("itemName")]
      public string DetailName
      {
         get;
         set;
      }

      [JsonProperty("Photos")]
      public IEnumerable<XImage> Images
      {
         // The getter returns the backing list itself. The setter replaces the list's contents and
         // treats null as an empty collection, so Images never returns null.
         get => _images;
         set
         {
            _images.Clear();
            _images.AddRange(value ?? Enumerable.Empty<XImage>());
         }
      }

      /// <summary>
      /// The backing field stays out of the JSON; images travel only under "Photos".
      /// </summary>
      [JsonIgnore]
      private readonly List<XImage> _images = new List<XImage>();
   }
}
