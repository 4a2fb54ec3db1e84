namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Данные о зарегистрированном месте жительства или месте пребывания (элемент FL_8_AddrReg)
    /// </summary>
    public class FL_8_AddrReg
    {
    }
}
