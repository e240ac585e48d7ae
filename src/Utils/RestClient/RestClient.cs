/*
 * A minimal synchronous HTTP client over HttpWebRequest with a fixed endpoint, verb and optional
 * body. MakeRequest sends a JSON content type and writes the body only for POST and PUT. It
 * returns the response text and throws on any status other than 200. The generic overload then
 * deserializes that text with JsonReader.
 */
using System.IO;
using System.Net;
using System.Text;
using ZalviTor.Utils.RestClient.Enums;
using ZalviTor.Utils.RestClient.Serializers;

namespace ZalviTor.Utils.RestClient
{
    sealed class RestClient
    {
        public RestClient(string endpoint, HttpVerb method, string postData)
        {
            EndPoint = endpoint;
            Method = method;
            ContentType = "application/json; charset=utf-8"; 
            PostData = postData;
        }
        
        public string EndPoint { get; }
        public HttpVerb Method { get; }
        public string ContentType { get; }
        public string PostData { get; }
        
        /// <summary>
        /// parameters is appended verbatim to the endpoint, so it must carry its own separator,
        /// such as ? or /.
        /// </summary>
        public string MakeRequest(string parameters = "")
        {
            var request = (HttpWebRequest)WebRequest.Create(EndPoint + parameters);
            request.Method = Method.ToString();
            // Stays zero unless a body is written below, so requests without a body declare empty
            // content.
            request.ContentLength = 0;
            request.ContentType = ContentType;
                
            if (!string.IsNullOrEmpty(PostData) && (Method == HttpVerb.POST || Method == HttpVerb.PUT))
            {
                // ContentLength is the UTF-8 byte count rather than the character count, so
                // non-ASCII text is measured correctly.
                var bytes = Encoding.UTF8.GetBytes(PostData);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
                
            // GetResponse throws WebException for error statuses, and the check below also rejects
            // success statuses other than 200, such as 204.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                var responseValue = string.Empty;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    var message = $"Request failed. Received HTTP {response.StatusCode}";
                    throw new System.ApplicationException(message);
                }

                using (var responseStream = response.GetResponseStream())
                {
                    // A null response stream yields an empty string.
                    if (responseStream == null) return responseValue;

                    using (var streamReader = new StreamReader(responseStream))
                    {
                        responseValue = streamReader.ReadToEnd();
                    }
                }

                return responseValue;
            }
        }

        public T MakeRequest<T>(string parameters = "")
        {
           // An empty or malformed body makes deserialization throw, and the exception reaches the
           // caller.
           return JsonReader.Read<T>(MakeRequest(parameters));
        }
    }
}
