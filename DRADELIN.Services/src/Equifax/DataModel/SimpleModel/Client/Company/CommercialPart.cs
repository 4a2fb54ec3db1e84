/*
 * Memberless type; XmlSerializer writes any non-null instance as an empty element.
 */
namespace DRADELIN.Services.Equifax.DataModel.SimpleModel.Client.Company
{
    public class CommercialPart
    {
    }
}
