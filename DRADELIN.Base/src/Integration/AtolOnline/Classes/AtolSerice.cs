/*
 * Service block of the print object; holds only the callback address.
 */
namespace DRADELIN.Base.Integration.AtolOnline.Classes
{
    public class AtolSerice
    {
        public string callback_url { get; set; } = "";
    }
}
