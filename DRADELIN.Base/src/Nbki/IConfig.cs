namespace DRADELIN.Base.Nbki
{
    /// <summary>
    /// Settings of the NBKI credit bureau exchange (the module config and its test stand-in).
    /// </summary>
    public interface IConfig
    {
    }
}
