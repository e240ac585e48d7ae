/*
 * Builds JSON requests for the offers API and posts them through RestClient, to a base address
 * taken from settings or from a built-in default. GetPushNotification waits for the reply, parses
 * it, and returns null on any failure. The other public senders start a background POST and return
 * at once, discarding both the response and any error. Each request body is serialized by
 * JsonWriter, and the request goes to the base address with the method path appended.
 */
using System;
using System.Threading.Tasks;
using ZalviTor.Data;
using ZalviTor.Utils;
using ZalviTor.Utils.RestClient;
using ZalviTor.Utils.RestClient.Enums;
using ZalviTor.Utils.RestClient.Serializers;

namespace ZalviTor.Services
{
    public class ApiManager
    {
        private const string DefaultApiEndpoint = "https://api.offers.example/rest/OffersAPI.svc/";
        /// <summary>
        /// Read on every call, so a changed ApiUrl setting applies to the next request; a blank or
        /// missing setting falls back to the default, whose trailing slash lets method paths join
        /// directly.
        /// </summary>
        private string ApiEndpoint => string.IsNullOrWhiteSpace(AppSettingsManager.Instance.ApiUrl)
                ? DefaultApiEndpoint
                : AppSettingsManager.Instance.ApiUrl;

        public PushNotificationResponse GetPushNotification(string pushToken, TimeSpan userTime)
        {
            try
            {
                // The language is fixed to ru, and PushNotificationGuid stays Guid.Empty because
                // no notification is known yet.
                var requestObject = new PushNotificationRequest { Lang = "ru", PushToken = pushToken, UserTime = userTime.TotalSeconds };
                return ExecutePostRequest<PushNotificationResponse>("user/push/notification", requestObject);
            }
            catch
            {
                // Network, HTTP status and JSON errors all become null, which OffersChecker treats
                // as no offer.
                return null;
            }
        }

        public void SendPushNotificationAppRunAsync(string pushToken)
        {
            try
            {
                var requestObject = new CommonPushNotificationRequest { Lang = "ru", PushToken = pushToken };
                // Returns before anything is sent; errors while serializing or sending surface
                // inside the background task, not in this catch.
                ExecutePostRequestAsync("user/push/app/run", requestObject);
            }
            catch
            {
                //ignore
            }
        }

        public void SendUserNotificationViewedAsync(string pushToken, Guid pushNotificationGuid) =>
            SendUserNotificationAsync(pushToken, pushNotificationGuid, false);

        public void SendUserNotificationClickedAsync(string pushToken, Guid pushNotificationGuid) =>
            SendUserNotificationAsync(pushToken, pushNotificationGuid, true);

        /// <summary>
        /// Shared by the viewed and clicked reports, which differ only in isClicked.
        /// </summary>
        private void SendUserNotificationAsync(string pushToken, Guid pushNotificationGuid, bool isClicked)
        {
            try
            {
                var requestObject = new UserNotificationRequest { Lang = "ru", 
                    PushToken = pushToken, PushNotificationGuid = pushNotificationGuid,
                    IsClicked = isClicked
                };
                ExecutePostRequestAsync("user/push/notification/action", requestObject);
            }
            catch
            {
                //ignore
            }
        }
        
        private T ExecutePostRequest<T>(string apiMethod, object requestObject)
        {
            return CreatePostClient(apiMethod, requestObject).MakeRequest<T>();
        }

        /// <summary>
        /// Runs the whole request, serialization included, on a started task that is not returned,
        /// so callers can neither await it nor see its outcome.
        /// </summary>
        private void ExecutePostRequestAsync(string apiMethod, object requestObject)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    CreatePostClient(apiMethod, requestObject).MakeRequest();
                }
                catch
                {
                    //ignore
                }
            });
        }

        /// <summary>
        /// The URL is the base address plus the method path, e.g. the default base followed by
        /// user/push/app/run.
        /// </summary>
        private RestClient CreatePostClient(string apiMethod, object requestObject)
        {
            var postData = JsonWriter.WriteToString(requestObject);
            return new RestClient(ApiEndpoint + apiMethod, HttpVerb.POST, postData);
        }
    }
}
