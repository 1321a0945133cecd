// Stand-in for the ad service: no ads are shown, each call is written to the console.
using System;

namespace Race_Android_Debag_Version
{
    public static class AdsManager
    {
        public static void ShowIntAds()
        {
            Console.WriteLine("AdsManager.ShowIntAds");
        }

        public static void ShowBanner()
        {
            Console.WriteLine("AdsManager.ShowBanner");
        }

        public static void Hidebanner()
        {
            Console.WriteLine("AdsManager.Hidebanner");
        }
    }
}
