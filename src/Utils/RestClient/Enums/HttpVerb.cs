/*
 * HTTP methods for RestClient, whose enum names are sent as the request method.
 */
namespace ZalviTor.Utils.RestClient.Enums
{
    public enum HttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
