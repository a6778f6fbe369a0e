/*
 * Loads advertising settings from an XML source into static lists and flags, then picks weighted
 * random banner links from them. getAdsParams reads the document in one pass. It sets the
 * visibility flags and the rotation period, builds CommonAdsUrl or BrareniaUrl entries for two
 * banner sizes, and hands the BlackList and WhiteList sections to helper readers that advance the
 * same reader up to their closing tags. A running sum of string hash codes is compared with an
 * optional cs element; on a match, listeners are notified and zero frequencies are filled in.
 * GetRandomLink filters entries by the current UI language and draws one weighted by Frequency,
 * while getRandomBrareniaInternalLink builds a promotional link with a localized image.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Collections;
using Properties = AlnoZa.AdsHelper.Properties;

namespace AlnoZa.Utils
{
    public class AdsHelper
    {
        /// <summary>
        /// Big is assigned only to 728x90 entries and Small only to 468x60 entries by the XML
        /// readers; other sizes are dropped.
        /// </summary>
        public enum LinkType { Big, Small };
        /// <summary>
        /// The declared order matters: getRandomBrareniaInternalLink casts a random index from 0 to
        /// the dictionary count minus one into this enum, so the values 0 to 5 must match the six
        /// dictionary keys.
        /// </summary>
        public enum BrareniaInternalLinkType { WantAdsHere, Donate, Subscribe, Facebook, Twitter, GooglePlus };
        /// <summary>
        /// One parsed ad entry. RightHash holds the cs attribute read from XML, and RealHash holds
        /// the sum recomputed from the other attributes. Frequency is a selection weight, and
        /// IsShown is set once GetRandomLink has returned the entry.
        /// </summary>
        public class CommonAdsUrl
        {
            public string Url { get; set; }
            public uint Frequency { get; set; }
            public long RightHash { get; set; }
            public long RealHash { get; set; }
            public LinkType Type { get; set; }
            /// <summary>
            /// When false, GetRandomLink returns the entry at most once, because an entry that is
            /// already shown and not rotated is passed over.
            /// </summary>
            public bool Rotated { get; set; }
            public bool IsShown { get; set; }
            public string Lang { get; set; }
            public CommonAdsUrl(long rightHash, long realHash, string url, uint fr, LinkType type, string lang, bool rotated = true)
            {
                RightHash = rightHash;
                RealHash = realHash;
                Url = url;
                Frequency = fr;
                Type = type;
                Lang = lang;
                Rotated = rotated;
                IsShown = false;
            }
        }

        /// <summary>
        /// Created instead of CommonAdsUrl when an AdsUrl element in the main list carries a
        /// non-empty image attribute; getRandomBrareniaLink selects only this subtype.
        /// </summary>
        public class BrareniaUrl : CommonAdsUrl
        {
            public string ImageUrl { get; set; }
            public BrareniaUrl(long rightHash, long realHash, string url, string imageUrl, uint fr, LinkType type, string lang, bool rotated = true) : base(rightHash, realHash, url, fr, type, lang, rotated)
            {
                ImageUrl = imageUrl;
            }
        }
        /// <summary>
        /// Built only by getRandomBrareniaInternalLink, with both hashes set to zero so that
        /// CheckHash accepts it.
        /// </summary>
        public class InternalBrareniaAds : CommonAdsUrl
        {
            public System.Drawing.Image image { get; set; }
            public InternalBrareniaAds(long rightHash, long realHash, string url, System.Drawing.Image im, uint fr, LinkType type, string lang, bool rotated = true) : base(rightHash, realHash, url, fr, type, lang, rotated)
            {
                this.image = im;
            }

        }

        /// <summary>
        /// Plain URL strings of the accepted 728x90 and 468x60 entries. They are cleared at the
        /// start of each getAdsParams call and used by ReadWhiteListLinks to skip duplicate URLs.
        /// </summary>
        public static IList<string> bigBannerLinks = new List<string>();
        public static IList<string> smallBannerLinks = new List<string>();
        /// <summary>
        /// Unlike the two string lists above, bannerLinks, whiteList and blackListPatterns are not
        /// cleared by getAdsParams, so each call appends to what earlier calls loaded.
        /// </summary>
        public static IList<CommonAdsUrl> bannerLinks = new List<CommonAdsUrl>();
        public static IList<string> blackListPatterns = new List<string>();
        public static IList<CommonAdsUrl> whiteList = new List<CommonAdsUrl>();
        /// <summary>
        /// A current culture in this list gets a "lang/" path prefix in internal links; any other
        /// culture gets no prefix.
        /// </summary>
        public static IList<string> supportedLangForInternalAds = new List<string>(new string[] { "de", "fr", "it", "es", "pt", "br", "cn", "tw", "jp", "pl", "ru", "tr" });
        /// <summary>
        /// Filled once by the static constructor. The string values are format strings whose {0}
        /// takes the optional language prefix.
        /// </summary>
        public static IDictionary<BrareniaInternalLinkType, string> brareniaInternalAdsLinks = new Dictionary<BrareniaInternalLinkType, string>();
        public static bool adsVisible;
        public static bool vpnOfferVisible;
        /// <summary>
        /// Keeps 120 until a RotInt element is read. A RotInt value that does not parse sets it to
        /// 0, because TryParse writes 0 on failure.
        /// </summary>
        public static int rotationPeriodInSec = 120;
        /// <summary>
        /// Element and attribute names that the readers match exactly and case-sensitively against
        /// the XML.
        /// </summary>
        private static string AdsVisible_PN    = "AdsVisible";
        private static string VpnOfferVisible_PN = "VpnOfferVisible";
        private static string AdsUrl_PN        = "AdsUrl";
        private static string RotInt_PN        = "RotInt";
        private static string Rot_PN           = "rot";
        private static string Url_PN           = "url";
        private static string Cs_PN            = "cs";
        private static string Image_PN         = "image";
        private static string Width_PN         = "width";
        private static string Height_PN        = "height";
        private static string BlackList_PN     = "BlackList";
        private static string WhiteList_PN     = "WhiteList";
        private static string UrlPattern_PN    = "urlPattern";
        private static string Var_PN           = "var";
        private static string Language_PN      = "language";

        public delegate void VoidDelegate();
        /// <summary>
        /// Raised only after a complete read whose checksum matches or is absent. It runs before
        /// UpdateOccurFrequency, so handlers still see zero frequencies on entries that gave no
        /// var.
        /// </summary>
        public static VoidDelegate AdsParamsRecieved;
        public static Exception LastError;
        private static ILogWriter Log;
        public delegate void VoidStringDelegate(string str);
        /// <summary>
        /// Receives a fixed failure message when the checksum does not match or when reading
        /// throws.
        /// </summary>
        public static VoidStringDelegate SendWebBrowserErrorLog;

        private static Random randomizer = new Random();

        public static void SetLogger(ILogWriter log)
        {
            Log = log;
        }

        /// <summary>
        /// True when the hash recomputed from an entry's attributes equals the cs value stored with
        /// it.
        /// </summary>
        public static bool CheckHash(CommonAdsUrl lnk)
        {
            return lnk.RealHash == lnk.RightHash;
        }
        /// <summary>
        /// Fills the internal link table before any static member is used, so
        /// getRandomBrareniaInternalLink never sees an empty dictionary.
        /// </summary>
        static AdsHelper()
        {
            InitBrareniaInternalAdsLinks();
        }

        public static void getAdsParams() 
        {
            if (Log != null)
            {
                Log.Debug("getAdsParams thread started");
            }
            // LastError is reset per call and keeps only the last exception caught; parse errors
            // in single elements do not stop the read.
            LastError = null;
            bigBannerLinks.Clear();
            smallBannerLinks.Clear();
            XmlTextReader reader = null;
            // sum collects hash codes of the AdsVisible, VpnOfferVisible and RotInt texts plus
            // every AdsUrl cs attribute, and it is compared with checkSum from the cs element.
            // Without a cs element, hasCs stays false and no check is made.
            long sum = 0;
            long checkSum = 0;
            bool hasCs = false;
            try
            {
                // Opens whatever source BrareniaUrls.AdsParamsXml names; any failure there reaches
                // the outer catch.
                reader = new XmlTextReader(BrareniaUrls.AdsParamsXml);

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            if (reader.Name.Equals(AdsVisible_PN))
                            {
                                // The default of 1 survives only if ReadString throws. Non-numeric
                                // text makes TryParse set 0, which hides ads.
                                uint visible = 1;
                                try
                                {
                                    String adsVisible = reader.ReadString();
                                    uint.TryParse(adsVisible, out visible);
                                    sum += adsVisible.GetHashCode();
                                }
                                catch (Exception exception)
                                {
                                    LastError = exception;
                                }
                                adsVisible = visible == 1;
                            }
                            else if (reader.Name.Equals(VpnOfferVisible_PN))
                            {
                                uint showVpnOffer = 1;
                                try
                                {
                                    String showVpnOfferStr = reader.ReadString();
                                    uint.TryParse(showVpnOfferStr, out showVpnOffer);
                                    sum += showVpnOfferStr.GetHashCode();
                                }
                                catch (Exception exception)
                                {
                                    LastError = exception;
                                }
                                vpnOfferVisible = showVpnOffer == 1;
                            }
                            else if (reader.Name.Equals(Cs_PN))
                            {
                                try
                                {
                                    // A value that does not parse as a 64-bit integer leaves hasCs
                                    // false, which turns the checksum test off for this read.
                                    checkSum = XmlConvert.ToInt64(reader.ReadString());
                                    hasCs = true;
                                }
                                catch (Exception exception)
                                {
                                    LastError = exception;
                                }
                            }
                            else if (reader.Name.Equals(RotInt_PN))
                            {
                                try
                                {
                                    String rotIntStr = reader.ReadString();
                                    Int32.TryParse(rotIntStr, out rotationPeriodInSec);
                                    sum += rotIntStr.GetHashCode();
                                }
                                catch (Exception exception)
                                {
                                    LastError = exception;
                                }
                            }
                            else if (reader.Name.Equals(AdsUrl_PN))
                            {
                                // Guetting link attributes
                                // lang
                                String lang = reader.GetAttribute(Language_PN);
                                // url
                                String urlStr = reader.GetAttribute(Url_PN);
                                // image
                                String image = reader.GetAttribute(Image_PN);
                                // width
                                String width = reader.GetAttribute(Width_PN);
                                // height
                                String height = reader.GetAttribute(Height_PN);
                                // var
                                String var = reader.GetAttribute(Var_PN);
                                // rot
                                String rot = reader.GetAttribute(Rot_PN);

                                // Attributes that take part in the entry's own hash, csCs. Missing
                                // or empty ones are skipped in the loop below.
                                String[] attrs = { width, height, urlStr, image, var, rot, lang };


                                uint widthInt = 0;
                                uint heightInt = 0;
                                uint fr = 0;
                                long sumCs = 0;

                                uint.TryParse(width, out widthInt);
                                uint.TryParse(height, out heightInt);
                                uint.TryParse(var, out fr);
                                // The entry's cs attribute is added to the document-wide sum even
                                // when the size is not accepted below, and it is stored as
                                // RightHash for CheckHash.
                                long.TryParse(reader.GetAttribute(Cs_PN), out sumCs);
                                sum += sumCs;
                                long csCs = 0;
                                foreach (String attr in attrs)
                                {
                                    if (!String.IsNullOrEmpty(attr))
                                    {
                                        csCs += attr.GetHashCode();
                                    }
                                }
                                // A missing or empty rot means rotated; otherwise only the exact
                                // text "true" enables rotation, so "True" or "1" disables it.
                                bool rotated = !String.IsNullOrEmpty(rot) ? rot.Equals("true") : true;
                                // For example, width 728 with height 90 gives a Big entry and 468
                                // with 60 a Small one, while 300 with 250 adds nothing to any
                                // list.
                                if (widthInt == 728 && heightInt == 90)
                                {
                                    bannerLinks.Add(String.IsNullOrEmpty(image) ? new CommonAdsUrl(sumCs, csCs, urlStr, fr, LinkType.Big, lang, rotated) : new BrareniaUrl(sumCs, csCs, urlStr, image, fr, LinkType.Big, lang, rotated));
                                    bigBannerLinks.Add(urlStr);
                                }
                                else if (widthInt == 468 && heightInt == 60)
                                {
                                    bannerLinks.Add(String.IsNullOrEmpty(image) ? new CommonAdsUrl(sumCs, csCs, urlStr, fr, LinkType.Small, lang, rotated) : new BrareniaUrl(sumCs, csCs, urlStr, image, fr, LinkType.Small, lang, rotated));
                                    smallBannerLinks.Add(urlStr);
                                }
                            }
                            else if (reader.Name.Equals(BlackList_PN))
                            {
                                // The helper advances the shared reader to the closing BlackList
                                // tag, so the outer loop resumes after that section.
                                ReadBlackListPatterns(reader);
                            }
                            else if (reader.Name.Equals(WhiteList_PN))
                            {
                                ReadWhiteListLinks(reader);
                            }
                            break;
                    }
                }
                reader.Close();

                // On a mismatch, ads are hidden and the method returns before AdsParamsRecieved
                // and UpdateOccurFrequency, while the entries already added stay in the lists.
                if (hasCs && sum != checkSum)
                {
                    adsVisible = false;
                    if (SendWebBrowserErrorLog != null)
                        SendWebBrowserErrorLog("Failed to read ads.xml");
                    return;
                }

                if (AdsParamsRecieved != null)
                {
                    AdsParamsRecieved();
                }
                UpdateOccurFrequency();
            }
            catch (Exception exception)
            {
                LastError = exception;
                // The reader can be null here only if its constructor threw.
                if (reader != null)
                    reader.Close();
                if (SendWebBrowserErrorLog != null)
                    SendWebBrowserErrorLog("Failed to read ads.xml");
            }
            if (Log != null)
            {
                Log.Debug("getAdsParams thread finished");
            }
        }

        /// <summary>
        /// Reads AdsUrl elements until the closing WhiteList tag and appends accepted ones to
        /// whiteList. It uses the same reader as getAdsParams, so on return the outer loop
        /// continues right after the section.
        /// </summary>
        private static void ReadWhiteListLinks(XmlTextReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.
                        if (reader.Name.Equals(AdsUrl_PN))
                        {
                            // Guetting link attributes
                            // lang
                            String lang = reader.GetAttribute(Language_PN);
                            // url
                            String urlStr = reader.GetAttribute(Url_PN);

                            // width
                            uint width;
                            uint.TryParse(reader.GetAttribute(Width_PN), out width);
                            // height
                            uint height;
                            uint.TryParse(reader.GetAttribute(Height_PN), out height);
                            // var
                            uint var = 0;
                            uint.TryParse(reader.GetAttribute(Var_PN), out var);
                            // cs
                            int cs;
                            // Parsed as int here, while the main list uses long. An absent
                            // attribute gives 0.
                            int.TryParse(reader.GetAttribute(Cs_PN), out cs);
                            // rot
                            String rot = reader.GetAttribute(Rot_PN);

                            bool rotated = !String.IsNullOrEmpty(rot) ? rot.Equals("true") : true;

                            // Width and height are hashed as their parsed numbers, so a missing
                            // attribute contributes the hash of "0". A missing url makes
                            // GetHashCode throw, which aborts the whole read through the outer
                            // catch in getAdsParams.
                            int csCs = width.ToString().GetHashCode() + height.ToString().GetHashCode() + urlStr.GetHashCode();
                            if (var > 0)
                                csCs += var.ToString().GetHashCode();
                            if (!String.IsNullOrEmpty(lang))
                                csCs += lang.GetHashCode();
                            if (!String.IsNullOrEmpty(rot))
                                csCs += rot.GetHashCode();
                            // A URL already loaded as a banner of the same size is not added
                            // again.
                            if (width == 728 && height == 90 && !bigBannerLinks.Contains(urlStr))
                            {
                                whiteList.Add(new CommonAdsUrl(cs, csCs, urlStr, var, LinkType.Big, lang, rotated));
                            }
                            else if (width == 468 && height == 60 && !smallBannerLinks.Contains(urlStr))
                            {
                                whiteList.Add(new CommonAdsUrl(cs, csCs, urlStr, var, LinkType.Small, lang, rotated));
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name.Equals(WhiteList_PN))
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Whitelist and banner weights are normalized separately, each list on its own.
        /// </summary>
        private static void UpdateOccurFrequency()
        {
            UpdateOccurFrequency(whiteList);
            UpdateOccurFrequency(bannerLinks);
        }

        /// <summary>
        /// Shares whatever Frequency is not given explicitly evenly among the entries with
        /// Frequency 0. For example, weights 30 and 20 with three zero entries give (100 - 50) / 3
        /// = 16 each, after integer division. If no entry has 0, the list is left unchanged.
        /// </summary>
        private static void UpdateOccurFrequency(IList<CommonAdsUrl> links)
        {
            IList<CommonAdsUrl> rest = new List<CommonAdsUrl>();
            uint sum = 0;
            foreach (var l in links)
            {
                if (l.Frequency == 0)
                {
                    rest.Add(l);
                }
                else
                {
                    sum += l.Frequency;
                }
            }

            if (rest.Count == 0)
            {
                return;
            }

            uint restPerc = (100 - sum) / (uint)rest.Count;
            foreach (var l in rest)
            {
                l.Frequency = restPerc;
            }
        }

        /// <summary>
        /// Returns a promotional link chosen uniformly from the six internal link types. Its image
        /// and path prefix depend on whether the current UI culture is German or in the supported
        /// language list.
        /// </summary>
        public static InternalBrareniaAds getRandomBrareniaInternalLink()
        {
            int index = randomizer.Next(brareniaInternalAdsLinks.Count);
            // Default image. Every enum value has a case below, so the switch always replaces it.
            System.Drawing.Image image = Properties.Resources.donate_en;

            String currLang = LocaleUtils.getShortCulture(Thread.CurrentThread.CurrentUICulture.Name);

            bool isDe = currLang == "de";

            switch((BrareniaInternalLinkType)index) 
            {
                case BrareniaInternalLinkType.Donate: 
                    image = isDe ? Properties.Resources.donate_de : Properties.Resources.donate_en;
                break;
                case BrareniaInternalLinkType.Facebook:
                    image = isDe ? Properties.Resources.facebook_de : Properties.Resources.facebook_en;
                break;
                case BrareniaInternalLinkType.GooglePlus:
                    image = isDe ? Properties.Resources.googleplus_de : Properties.Resources.googleplus_en;
                break;
                case BrareniaInternalLinkType.Subscribe:
                    image = isDe ? Properties.Resources.email_de : Properties.Resources.email_en;
                break;
                case BrareniaInternalLinkType.Twitter:
                    image = isDe ? Properties.Resources.twitter_de : Properties.Resources.twitter_en;
                break;
                case BrareniaInternalLinkType.WantAdsHere:
                    image = isDe ? Properties.Resources.ads_de : Properties.Resources.ads_en;
                break;
            }

            uint imageHeight = (uint)(image.Size.Height)/2;

            String link = brareniaInternalAdsLinks[(BrareniaInternalLinkType)index];
            // Fills {0} in the link template. For example, culture "fr" inserts "fr/" before the
            // path, while an unlisted culture inserts nothing.
            link = String.Format(link, 
                    ( supportedLangForInternalAds.IndexOf(currLang) >= 0 ) ? currLang + "/" : ""
                    );
            // The frequency is 100 / 6 = 16 with integer division.
            return new InternalBrareniaAds(0, 0, link, image, (uint)(100 / brareniaInternalAdsLinks.Count), LinkType.Big, currLang, true);
        }

        public static CommonAdsUrl getRandomBannerLink()
        {
            return GetRandomLink(bannerLinks);
        }

        public static CommonAdsUrl getRandomLinkFromWhiteList()
        {
            return GetRandomLink(whiteList);
        }

        /// <summary>
        /// Limits the draw to entries that had an image attribute, that is, the BrareniaUrl
        /// instances.
        /// </summary>
        public static CommonAdsUrl getRandomBrareniaLink()
        {
            IList<CommonAdsUrl> banners = new List<CommonAdsUrl>();
            foreach (var l in bannerLinks)
            {
                if (l is BrareniaUrl)
                {
                    banners.Add(l);
                }
            }

            return GetRandomLink(banners);
        }

        /// <summary>
        /// The number of attempts equals the size of the unfiltered list. Each attempt draws a
        /// number below the total weight of the language-matched entries and walks the cumulative
        /// sums. Once the drawn number falls below a running sum, every later entry also passes
        /// that test, so the first entry at or after the drawn one that is unshown or rotated is
        /// returned. A redraw happens only when none of those remain.
        /// </summary>
        private static CommonAdsUrl GetRandomLink(IList<CommonAdsUrl> links)
        {
            int count = links.Count;
            IList<CommonAdsUrl> lLinks = GetLangLinks(links);

            uint sum = 0;
            foreach (CommonAdsUrl item in lLinks)
                sum += item.Frequency;

            while (count-- > 0)
            {
                // With a total weight of 0, for example no language match, Next returns 0 and no
                // entry passes the strict comparison, so the method ends with null.
                int rand = randomizer.Next((int)sum);
                uint frequencySum = 0;
                foreach (CommonAdsUrl item in lLinks)
                {
                    frequencySum += item.Frequency;
                    if (rand < frequencySum)
                    {
                        if (!item.IsShown || item.Rotated)
                        {
                            item.IsShown = true;
                            return item;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps entries with no language set plus those whose Lang equals the short culture of the
        /// current thread's UI culture. The comparison is exact and case-sensitive.
        /// </summary>
        private static IList<CommonAdsUrl> GetLangLinks(IList<CommonAdsUrl> links)
        {
            String currLang = LocaleUtils.getShortCulture(Thread.CurrentThread.CurrentUICulture.Name);

            IList<CommonAdsUrl> langLinks = new List<CommonAdsUrl>();
            foreach (CommonAdsUrl link in links)
            {
                if (String.IsNullOrEmpty(link.Lang) || link.Lang.Equals(currLang))
                {
                    langLinks.Add(link);
                }
            }
            return langLinks;
        }

        /// <summary>
        /// Collects non-empty urlPattern texts until the closing BlackList tag. Other elements
        /// inside the section are ignored.
        /// </summary>
        private static void ReadBlackListPatterns(XmlTextReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(UrlPattern_PN))
                {
                    String pattern = reader.ReadString();
                    if (!String.IsNullOrEmpty(pattern))
                    {
                        blackListPatterns.Add(pattern);
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(BlackList_PN))
                {
                    return;
                }
            }
        }

        private static void InitBrareniaInternalAdsLinks()
        {
            // Clearing first lets the Add calls below run without a duplicate-key exception if
            // this method is called again.
            brareniaInternalAdsLinks.Clear();
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.WantAdsHere, "http://www.alnoza.com/{0}ads/request.aspx");
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.Donate, "http://www.alnoza.com/{0}r/store.htm");
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.Subscribe, "http://www.alnoza.com/{0}subscription.htm");
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.Facebook, "http://www.alnoza.com/{0}r/facebook.aspx");
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.Twitter, "http://www.alnoza.com/{0}r/twitter.aspx");
            brareniaInternalAdsLinks.Add(BrareniaInternalLinkType.GooglePlus, "http://www.alnoza.com/{0}r/google_plus.aspx");
        }
    }
}
