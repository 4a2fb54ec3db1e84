namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Информация о представителе.
    /// </summary>
    public class ManagerLegal : Legal
    {
        /// <summary>
        /// This always returns null, so callers must check the result.
        /// </summary>
        public byte[] GetData()
        {
            return null;
        }
    }
}
