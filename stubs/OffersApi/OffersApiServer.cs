// Stand-in for the offers API (an outside ad service that can't be had here): it answers ZalviTor's
// requests on a URL prefix of this machine, serves an offer image and page of its own, and keeps
// what it received.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ZalviTor.Stubs.OffersApi
{
    public class ReceivedRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Body { get; set; }
    }

    public class OffersApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly byte[] image = CreateImage();

        public OffersApiServer(string prefix)
        {
            Prefix = prefix;
            listener.Prefixes.Add(prefix);
        }

        public string Prefix { get; }

        public BlockingCollection<ReceivedRequest> Requests { get; } = new BlockingCollection<ReceivedRequest>();

        public void Start()
        {
            listener.Start();
            Task.Factory.StartNew(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var path = context.Request.Url.AbsolutePath;
            Console.WriteLine($"{context.Request.HttpMethod} {path} {body}");

            var response = context.Response;
            var content = new byte[0];
            if (path.EndsWith("/user/push/notification"))
            {
                response.ContentType = "application/json";
                content = Encoding.UTF8.GetBytes(
                    $"{{\"push_notification_guid\":\"{Guid.NewGuid()}\",\"img_url\":\"{Prefix}offer.png\",\"url\":\"{Prefix}offer\"}}");
            }
            else if (path.EndsWith("/offer.png"))
            {
                response.ContentType = "image/png";
                content = image;
            }
            else if (path.EndsWith("/offer"))
            {
                response.ContentType = "text/html";
                content = Encoding.UTF8.GetBytes("<html><body><h1>Offer</h1></body></html>");
            }
            else if (!path.EndsWith("/user/push/app/run") && !path.EndsWith("/user/push/notification/action"))
            {
                response.StatusCode = 404;
            }

            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
            Requests.Add(new ReceivedRequest { Method = context.Request.HttpMethod, Path = path, Body = body });
        }

        private static byte[] CreateImage()
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public void Dispose() => listener.Close();
    }
}
