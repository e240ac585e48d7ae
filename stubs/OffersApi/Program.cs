// Stand-in for the offers API: starts OffersApiServer on the URL prefix given as the first argument.
using System;
using System.Threading;

namespace ZalviTor.Stubs.OffersApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new OffersApiServer(args.Length > 0 ? args[0] : "http://127.0.0.1:8080/");
            server.Start();
            Console.WriteLine($"Offers API stand-in listening on {server.Prefix}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
