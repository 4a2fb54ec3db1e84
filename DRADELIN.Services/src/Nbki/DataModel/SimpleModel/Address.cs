/*
 * Holds the parts of one postal address as independent, unvalidated strings; each starts as null
 * and none is derived from another.
 */
namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Address
    {
       public string District { get; set; }
       public string City { get; set; }
       public string Street { get; set; }
       public string StreetType { get; set; }
       public string House { get; set; }
       public string Appartment { get; set; }
       public string Building { get; set; }
       public string Corpus { get; set; }
       public string PostalCode { get; set; }
       public string Prov { get; set; }
    }
}
