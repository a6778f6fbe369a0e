// The example caller of the ad helper: does what a host does with AdsHelper and prints what it read.
// Usage: Ads.exe [ad parameters XML]   (by default the ad service's stand-in, stubs/ads.xml)
using System;
using System.IO;
using AlnoZa.Utils;

namespace Ads
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The log is handed in before any other AdsHelper call.
            AdsHelper.SetLogger(new Host.ConsoleLog());
            // The first argument gives the XML path; otherwise ads.xml in the program's folder is
            // used.
            BrareniaUrls.AdsParamsXml = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ads.xml");
            // Both callbacks are assigned before getAdsParams, so they are already in place when
            // it runs.
            AdsHelper.AdsParamsRecieved = () => Console.WriteLine("Ad parameters received");
            AdsHelper.SendWebBrowserErrorLog = text => Console.WriteLine("Error log: " + text);
            AdsHelper.getAdsParams();

            // The fields are read only after getAdsParams has returned.
            Console.WriteLine("adsVisible: " + AdsHelper.adsVisible);
            Console.WriteLine("vpnOfferVisible: " + AdsHelper.vpnOfferVisible);
            Console.WriteLine("rotationPeriodInSec: " + AdsHelper.rotationPeriodInSec);
            Console.WriteLine("black list: " + string.Join(", ", AdsHelper.blackListPatterns));
            Print("banner", AdsHelper.getRandomBannerLink());
            Print("white list", AdsHelper.getRandomLinkFromWhiteList());
            Print("own banner", AdsHelper.getRandomBrareniaLink());
            // Kept in a variable because both its link and its image size are printed from the
            // same pick.
            var internalLink = AdsHelper.getRandomBrareniaInternalLink();
            Print("internal", internalLink);
            Console.WriteLine("internal image: " + internalLink.image.Width + "x" + internalLink.image.Height);
        }

        /// <summary>
        /// Prints "none" for a null link, otherwise the URL, the frequency and the CheckHash
        /// result.
        /// </summary>
        private static void Print(string what, AdsHelper.CommonAdsUrl link)
        {
            Console.WriteLine(link == null ? what + ": none" : string.Format("{0}: {1} (frequency {2}, CheckHash {3})",
                what, link.Url, link.Frequency, AdsHelper.CheckHash(link)));
        }
    }
}
