namespace OBBELOR.Libs.SimpleHttp
{
    /// <summary>
    /// Verb of a SimpleRequest. The mixed-case names are the same verbs as the upper-case ones.
    /// JsonPost is a POST whose body is JSON (its content type defaults to application/json).
    /// </summary>
    public enum HttpMetod
    {
        GET,
        POST,
        PUT,
        DELETE,
        JsonPost,
        Get = GET,
        Post = POST,
        Put = PUT,
        Delete = DELETE
    }
}
