/*
 * Polls the offers API on a one-shot timer and shows each usable offer as a popup on the UI
 * thread. The timer fires once at Start. It is re-armed only after a poll yields nothing usable,
 * the popup fails to build, or a shown popup closes, so a new poll never runs while an offer is on
 * screen. The delay is the TimerPeriod setting in milliseconds, or five minutes.
 */
using System;
using System.Threading;
using System.Windows;
using ZalviTor.Utils;
using ZalviTor.View;

namespace ZalviTor.Services
{
    public class OffersChecker: IDisposable
    {
        private const int DefaultOfferTimerInterval = 300000; //5 minutes

        private readonly ApiManager apiManager;
        /// <summary>
        /// Null until Start; the null-conditional calls tolerate a tick path running before or
        /// after that.
        /// </summary>
        private Timer offerTimer;

        public OffersChecker()
        {
            apiManager = new ApiManager();
        }

        /// <summary>
        /// A missing or non-numeric setting falls back to 300000 ms.
        /// </summary>
        private int OfferTimerInterval => int.TryParse(AppSettingsManager.Instance.TimerPeriod, out var val) 
            ? val : DefaultOfferTimerInterval;

        private void OfferTimerOnElapsed(object state)
        {
            var pushToken = AppSettingsManager.Instance.PushToken;
            var pushNotification = apiManager.GetPushNotification(pushToken, DateTime.Now.TimeOfDay);
            
            // PushNotificationGuid is a non-nullable Guid, so this operand is null only when no
            // response arrived; a blank URL or image URL also counts as no offer.
            if (pushNotification?.PushNotificationGuid == null
                || string.IsNullOrWhiteSpace(pushNotification.Url) || string.IsNullOrWhiteSpace(pushNotification.ImgUrl))
            {
                // A period of Timeout.Infinite keeps the timer one-shot, so this schedules exactly
                // one future tick.
                offerTimer?.Change(OfferTimerInterval, Timeout.Infinite);
                return;
            }

            // The WPF window must be created on the dispatcher thread; Invoke blocks this timer
            // thread until construction finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                EvbenexOfferView view;
                try
                {
                    // The constructor downloads and checks the image and shows the window, so any
                    // failure there lands in the catch below.
                    view = new EvbenexOfferView(pushToken, pushNotification);
                }
                catch (Exception)
                {
                    offerTimer?.Change(OfferTimerInterval, Timeout.Infinite);
                    return;
                }
                // The next poll is scheduled only when this popup closes.
                view.Closed += (sender, args) =>
                {
                    offerTimer?.Change(OfferTimerInterval, Timeout.Infinite);
                };
            }));
        }
        
        public void Start()
        {
            // A due time of 0 polls immediately.
            offerTimer = new Timer(OfferTimerOnElapsed, null, 0, Timeout.Infinite);
        }

        public void Dispose() => offerTimer?.Dispose();
    }
}
