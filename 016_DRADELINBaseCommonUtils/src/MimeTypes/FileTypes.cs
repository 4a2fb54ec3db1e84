namespace DRADELIN.Base.Common.Utils.MimeTypes
{
    /// <summary>
    /// These names follow the top-level media types of MIME.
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
    }
}
