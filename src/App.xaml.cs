/*
 * On startup the app gives itself a persistent push token (a new GUID when the setting is empty),
 * creates the tray icon, reports the run to the API with that token and starts the offers checker,
 * which is disposed on exit.
 */
using System;
using System.Windows;
using ZalviTor.Services;
using ZalviTor.Utils;
using ZalviTor.View;

namespace ZalviTor
{
    public partial class App
    {
        private OffersChecker offersChecker;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (string.IsNullOrEmpty(AppSettingsManager.Instance.PushToken))
            {
                AppSettingsManager.Instance.ChangeSetting("PushToken", Guid.NewGuid().ToString());
            }

            new TaskbarView().TaskbarIcon.ForceCreate(false);
            new ApiManager().SendPushNotificationAppRunAsync(AppSettingsManager.Instance.PushToken);
            offersChecker = new OffersChecker();
            offersChecker.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The ?. skips disposal when offersChecker was never assigned.
            offersChecker?.Dispose();
            base.OnExit(e);
        }
    }
}
