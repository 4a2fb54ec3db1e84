namespace DRADELIN.Base.Common.Utils.MimeTypes
{
    /// <summary>
    /// These names follow the top-level media types of MIME; Unknown stands for a missing type.
    /// </summary>
    public enum FileTypes
    {
        Application,
        Audio,
        Example,
        Image,
        Message,
        Model,
        Multipart,
        Text,
        Video,

        /// <summary> No MIME type is known. </summary>
        Unknown,
    }
}
