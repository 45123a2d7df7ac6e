// Stand-in for the price web sites: see PriceSiteServer.
using System;
using System.Threading;

namespace PriceSites
{
    static class Program
    {
        /// <summary>
        /// PriceSites.exe PORT CSV
        /// </summary>
        static void Main(string[] args)
        {
            var port = new PriceSiteServer(args[1]).Start(int.Parse(args[0]));
            Console.WriteLine("PriceSites: http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
