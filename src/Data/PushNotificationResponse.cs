/*
 * JSON data contracts for the offers API. A common request carries the language, the push token
 * and the notification GUID, and two requests extend it with either the user's time of day or a
 * clicked flag. The response gives the offer's GUID, its image URL and its target URL. The
 * DataMember names fix the snake_case JSON keys on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace ZalviTor.Data
{
    [DataContract]
    public class CommonPushNotificationRequest
    {
        [DataMember(Name = "lang")] public string Lang { get; set; }
        [DataMember(Name = "push_token")] public string PushToken { get; set; }
        [DataMember(Name = "push_notification_guid")] public Guid PushNotificationGuid { get; set; }
    }
    
    [DataContract]
    public class PushNotificationRequest: CommonPushNotificationRequest
    {
        /// <summary>
        /// Seconds since local midnight; ApiManager fills it from TimeSpan.TotalSeconds of
        /// DateTime.Now.TimeOfDay.
        /// </summary>
        [DataMember(Name = "user_time")] public double UserTime { get; set; }
    }

    [DataContract]
    public class UserNotificationRequest: CommonPushNotificationRequest
    {
        /// <summary>
        /// False reports that the notification was viewed, true that it was clicked.
        /// </summary>
        [DataMember(Name = "is_clicked")] public bool IsClicked { get; set; }
    }

    [DataContract]
    public class PushNotificationResponse
    {
        [DataMember(Name = "push_notification_guid")] public Guid PushNotificationGuid { get; set; }
        [DataMember(Name = "img_url")] public string ImgUrl { get; set; }
        [DataMember(Name = "url")] public string Url { get; set; }
    }
}
