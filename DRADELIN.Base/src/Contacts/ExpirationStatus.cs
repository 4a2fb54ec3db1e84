namespace DRADELIN.Base.Contacts
{
    /// <summary>Состояние начислений по просрочке</summary>
    public enum ExpirationStatus
    {
        /// <summary>
        /// The values skip 2, so Overdued is stored as 3; do not renumber these values, because
        /// they are persisted.
        /// </summary>
        NotAccured = 0,                         //не начислено вообще
        Accured = 1,                            // начислено неустойку
        Overdued = 3                            //задолженность без начислений, ранее начислено пени / просрочка и в данный период не начислялась
    }
}
