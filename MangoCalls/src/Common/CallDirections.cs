namespace MangoCalls.Common
{
    /// <summary>
    /// The values are explicit; keep the numbers stable if they are stored. InOut is a call
    /// between two extensions. The parts name the directions several ways, so Input, Incoming and
    /// Inbound stand for In, and Output and Outbound for Out.
    /// </summary>
    public enum CallDirections
    {
        Undefined = 0,
        In = 1,
        InOut = 2,
        Out = 3,
        Unknown = 4,
        Input = In,
        Incoming = In,
        Inbound = In,
        Output = Out,
        Outbound = Out,
    }
}
