/*
 * A popup window that shows one offer image near the bottom-right of the work area. The
 * constructor does all the work synchronously: it downloads the image to a temp file with scheme
 * and size checks, decodes it into memory, sizes and positions the window, shows it and reports a
 * view. For the first two seconds the window stays topmost and ignores deactivation; after that,
 * losing focus closes it. Clicking the image closes the window, opens the offer URL when it is
 * http or https, and reports a click.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZalviTor.Services;
using ZalviTor.Utils;
using ZalviTor.Utils.Extensions;
using ZalviTor.Data;
using ZalviTor.Data.Enums;

namespace ZalviTor.View
{
    public partial class EvbenexOfferView
    { 
        /// <summary>
        /// The gap left between the popup and the right and bottom of the work area.
        /// </summary>
        private const int ViewSideMargin = 15;
        private const int CloseSideMargin = 10;
        private const int CloseLeftAndBottomMarginThreshold = 22;
        
        /// <summary>
        /// Limits checked by VerifyBitmapSize: each side at least 64 px, width at most 1024 and
        /// height at most 768, all inclusive.
        /// </summary>
        private const int MinImgPartSize = 64;
        private const int MaxImgWidth = 1024;
        private const int MaxImgHeight = 768;
        
        /// <summary>
        /// Inclusive byte limits applied to both the declared Content-Length and the bytes actually
        /// read.
        /// </summary>
        private const int MinImgBytes = 1;
        private const int MaxImgBytes = 10 * 1024 * 1024; //10 MB
        
        /// <summary>
        /// How long after showing the window deactivation is allowed to close it.
        /// </summary>
        private const int AllowCloseMsTimeout = 2000;

        private readonly string pushToken;
        private readonly PushNotificationResponse pushNotification;
        private readonly ApiManager apiManager;

        public EvbenexOfferView(string pushToken, PushNotificationResponse pushNotification) 
            : this(pushToken, pushNotification, new ApiManager())
        {
        }

        /// <summary>
        /// Throws if the image cannot be fetched or fails a check, in which case the window never
        /// becomes visible.
        /// </summary>
        public EvbenexOfferView(string pushToken, PushNotificationResponse pushNotification, ApiManager apiManager)
        {
            InitializeComponent();
            this.pushToken = pushToken;
            this.pushNotification = pushNotification;
            this.apiManager = apiManager;
            SetNotificationParameters();
        }

        private void SetNotificationParameters()
        {
            // The window and the image take the image's pixel size, so a 300x200 image gives a
            // 300x200 window.
            var imageSource = GetBackgroundImage();
            Width = imageSource.PixelWidth;
            Height = imageSource.PixelHeight;
            MainImage.Source = imageSource;
            MainImage.Width = imageSource.PixelWidth;
            MainImage.Height = imageSource.PixelHeight;
            MainImage.MouseLeftButtonUp += EvbenexOfferViewClick;
            
            SetViewPosition();
        }
        
        private BitmapImage GetBackgroundImage()
        {
            var imageFile = DownloadImage();
            try
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes the file during EndInit, which lets the finally block delete it
                // right afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(imageFile, UriKind.Absolute);
                bitmapImage.EndInit();
                VerifyBitmapSize(bitmapImage);
                return bitmapImage;
            }
            finally
            {
                // The temp file is removed whether decoding and the size checks succeed or throw.
                File.Delete(imageFile);
            }
        }

        private string DownloadImage()
        {
            var imgUri = GetImgUri();
            // GetTempFileName creates an empty file, which the catch deletes if the download
            // fails.
            var tempFile = Path.GetTempFileName();
            try
            {
                using (var webClient = new WebClient())
                using (var imageStream = webClient.OpenRead(imgUri))
                using (var fileStream = File.Create(tempFile))
                {
                    // Runs before any body bytes are read, so a missing, unparsable or
                    // out-of-range Content-Length rejects the image at once.
                    VerifyImgByteSize(webClient);
                    var buffer = new byte[81920];
                    long totalBytes = 0;
                    int read;
                    // The running total is checked as well, because the body can exceed the
                    // declared length; each chunk is written only while the total stays within 10
                    // MB.
                    while ((read = imageStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        totalBytes += read;
                        if (totalBytes > MaxImgBytes)
                        {
                            throw new InvalidDataException("Image is too large.");
                        }
                        fileStream.Write(buffer, 0, read);
                    }
                }
            }
            catch
            {
                File.Delete(tempFile);
                throw;
            }
            return tempFile;
        }

        private Uri GetImgUri()
        {
            // Only absolute http and https addresses pass, so file paths and other schemes are
            // refused before any request.
            if (Uri.TryCreate(pushNotification.ImgUrl, UriKind.Absolute, out var imgUri)
                && (imgUri.Scheme == Uri.UriSchemeHttp || imgUri.Scheme == Uri.UriSchemeHttps))
            {
                return imgUri;
            }
            throw new InvalidDataException("Unsupported image address.");
        }
        
        private void VerifyImgByteSize(WebClient webClient)
        {
            // Example: a Content-Length of 0 fails the 1-byte minimum, and 10485761 exceeds the 10
            // MB maximum.
            if(!long.TryParse(webClient.ResponseHeaders["Content-Length"], out var imageSize) 
                || imageSize.Between(MinImgBytes, MaxImgBytes) == false)
            {
                throw new InvalidDataException("Unexpected image size.");
            }
        }
        
        private void VerifyBitmapSize(BitmapSource bitmapImage)
        {
            if (bitmapImage.PixelWidth.Between(MinImgPartSize, MaxImgWidth) == false
                || bitmapImage.PixelHeight.Between(MinImgPartSize, MaxImgHeight) == false)
            {
                throw new InvalidDataException("Unexpected image dimensions.");
            }
        }

        private void SetViewPosition()
        {
            var taskBarSize = Utilities.GetTaskBarSize();
            var taskBarLocation = Utilities.GetTaskBarLocation();

            // Places the window ViewSideMargin in from the work area's right and bottom, e.g. a
            // 1920-wide work area and a 300-wide image give Left 1920 - 300 - 15 = 1605.
            Left = SystemParameters.WorkArea.Width - Width - ViewSideMargin;
            Top = SystemParameters.WorkArea.Height - Height - ViewSideMargin;
            
            if (taskBarLocation == TaskBarLocation.Bottom) Top-= taskBarSize;
            if (taskBarLocation == TaskBarLocation.Left || taskBarLocation == TaskBarLocation.Right) Left -= taskBarSize;
            
            // The window appears and the view is reported only after every check has passed.
            Visibility = Visibility.Visible;
            apiManager.SendUserNotificationViewedAsync(pushToken, pushNotification.PushNotificationGuid);
            SetCloseLogic();
        }

        /// <summary>
        /// Guards allowClose, which is shared between the delay task and the Deactivated handler on
        /// the UI thread.
        /// </summary>
        private readonly object allowCloseLocker = new object();
        private bool allowClose;
        /// <summary>
        /// After the two-second delay, a background task sets allowClose and then, on the UI
        /// thread, drops Topmost and activates the window, so the next loss of focus can close it.
        /// </summary>
        private void SetCloseLogic()
        {
            new Task(() =>
            {
                Thread.Sleep(AllowCloseMsTimeout);

                lock (allowCloseLocker)
                {
                    allowClose = true;
                }

                Dispatcher.Invoke(new Action(() =>
                {
                    Topmost = false;
                    Activate();
                }));

            }).Start();
        }
        
        private void EvbenexOfferViewClick(object sender, MouseButtonEventArgs args)
        {
            // Closing raises Closed, which re-arms the OffersChecker timer.
            Close();
            // The URL is opened only when it is an absolute http or https address, but the click
            // is reported either way.
            if (Uri.TryCreate(pushNotification.Url, UriKind.Absolute, out var offerUri)
                && (offerUri.Scheme == Uri.UriSchemeHttp || offerUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(pushNotification.Url);
            }
            apiManager.SendUserNotificationClickedAsync(pushToken, pushNotification.PushNotificationGuid);
        }

        private void EvbenexOfferViewDeactivated(object sender, EventArgs e)
        {
            lock (allowCloseLocker)
            {
                // Deactivation within the first two seconds leaves the window open.
                if (allowClose == false) return;

                try
                {
                    // Close can throw InvalidOperationException if the window is already closing.
                    Close();
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
