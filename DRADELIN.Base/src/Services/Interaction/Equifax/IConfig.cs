namespace DRADELIN.Base.Services.Interaction.Equifax
{
    /// <summary>
    /// Settings of the Equifax credit bureau exchange; ServiceFactory requires one.
    /// </summary>
    public interface IConfig
    {
    }
}
