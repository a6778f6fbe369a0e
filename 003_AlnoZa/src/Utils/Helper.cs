using System;

namespace AlnoZa.Utils
{
    public static class Helper<T>
    {
        /// <summary>Parses the name of a member of the enum T, such as an action name.</summary>
        public static T StringToEnum(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }
    }

    public static class LocaleUtils
    {
        /// <summary>
        /// The language code of the maker's site for a culture name: the two-letter language, but
        /// "br" for pt-BR, "cn" for zh-CN, "tw" for zh-TW and "jp" for Japanese.
        /// </summary>
        public static string getShortCulture(string cultureName)
        {
            switch (cultureName)
            {
                case "pt-BR": return "br";
                case "zh-CN": return "cn";
                case "zh-TW": return "tw";
            }
            string language = cultureName.Split('-')[0];
            return language == "ja" ? "jp" : language;
        }
    }

    public static class BrareniaUrls
    {
        /// <summary>
        /// The address of the ad parameters XML read by AdsHelper.getAdsParams. A setting: the
        /// caller points it at the file to read.
        /// </summary>
        public static string AdsParamsXml { get; set; }
    }
}
