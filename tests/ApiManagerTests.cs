/*
 * Each test gets a new OffersApiServer on a free loopback port and points the shared ApiUrl
 * setting at it. ApiManager's calls therefore reach that local server, which queues every request
 * after answering it. The tests take requests from that queue and check the path and JSON body.
 * xUnit builds a new instance per test, so the constructor resets ApiUrl even after
 * PollFailureGivesNull changes it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZalviTor.Services;
using ZalviTor.Stubs.OffersApi;
using ZalviTor.Utils;

namespace ZalviTor.Tests
{
    public class ApiManagerTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the server exists when Start is
        /// called.
        /// </summary>
        private readonly OffersApiServer server = new OffersApiServer($"http://127.0.0.1:{FreePort()}/");
        private readonly ApiManager apiManager = new ApiManager();

        public ApiManagerTests()
        {
            server.Start();
            // Set after Start so the listener is up before any request. The tests rely on
            // ApiManager reading its base URL from this setting.
            AppSettingsManager.Instance.ChangeSetting("ApiUrl", server.Prefix);
        }

        [Fact]
        public void PollReturnsTheOfferAndSendsTokenAndUserTime()
        {
            var offer = apiManager.GetPushNotification("token-1", TimeSpan.FromHours(1));

            Assert.NotEqual(Guid.Empty, offer.PushNotificationGuid);
            Assert.Equal(server.Prefix + "offer.png", offer.ImgUrl);
            Assert.Equal(server.Prefix + "offer", offer.Url);
            var request = NextRequest();
            Assert.Equal("/user/push/notification", request.Path);
            Assert.Contains("\"lang\":\"ru\"", request.Body);
            Assert.Contains("\"push_token\":\"token-1\"", request.Body);
            // One hour is sent as 3600, so user_time is in seconds.
            Assert.Contains("\"user_time\":3600", request.Body);
        }

        [Fact]
        public void PollFailureGivesNull()
        {
            // A port that was just found free has no listener, so the connection fails and the
            // poll must return null rather than throw.
            AppSettingsManager.Instance.ChangeSetting("ApiUrl", $"http://127.0.0.1:{FreePort()}/");

            Assert.Null(apiManager.GetPushNotification("token-1", TimeSpan.Zero));
        }

        [Fact]
        public void AppRunIsReported()
        {
            // The call is not awaited here. NextRequest waits for the server to record the
            // request, which it does only after closing its response.
            apiManager.SendPushNotificationAppRunAsync("token-2");

            var request = NextRequest();
            Assert.Equal("/user/push/app/run", request.Path);
            Assert.Contains("\"push_token\":\"token-2\"", request.Body);
        }

        [Fact]
        public void ViewAndClickAreReportedWithTheNotificationsGuid()
        {
            var guid = Guid.NewGuid();

            apiManager.SendUserNotificationViewedAsync("token-3", guid);
            var viewed = NextRequest();
            // Viewed is taken from the queue before clicked is sent, so the two requests cannot be
            // confused by arrival order.
            apiManager.SendUserNotificationClickedAsync("token-3", guid);
            var clicked = NextRequest();

            Assert.Equal("/user/push/notification/action", viewed.Path);
            Assert.Contains($"\"push_notification_guid\":\"{guid}\"", viewed.Body);
            Assert.Contains("\"is_clicked\":false", viewed.Body);
            Assert.Equal("/user/push/notification/action", clicked.Path);
            Assert.Contains($"\"push_notification_guid\":\"{guid}\"", clicked.Body);
            Assert.Contains("\"is_clicked\":true", clicked.Body);
        }

        private ReceivedRequest NextRequest()
        {
            // TryTake waits up to 10000 ms. If nothing arrives, it returns false and the assert
            // fails with this message.
            Assert.True(server.Requests.TryTake(out var request, 10000), "no request reached the stand-in");
            return request;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. Stopping the listener releases it for the
            // server, though another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Closing the listener makes GetContext throw, which ends the server's request loop.
        /// </summary>
        public void Dispose() => server.Dispose();
    }
}
