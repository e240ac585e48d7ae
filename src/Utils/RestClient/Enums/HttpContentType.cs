/*
 * Content kinds; RestClient sets a fixed JSON content type and does not read this enum.
 */
namespace ZalviTor.Utils.RestClient.Enums
{
    public enum HttpContentType
    {
        Standard,
        Json,
        XML
    }
}
