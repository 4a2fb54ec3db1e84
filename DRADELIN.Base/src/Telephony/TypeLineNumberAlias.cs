/*
 * Unknown is -1, so Telephony takes 0 and becomes the default, and the remaining members are
 * numbered 1 to 3.
 */
namespace DRADELIN.Base.Telephony
{
    public enum TypeLineNumberAlias
    {
        Unknown=-1,
        Telephony,
        MessangerWhatsapp,
        MessangerTelegram,
        Avito
    }

 
}
