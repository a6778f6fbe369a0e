/*
 * Tests the static AdsHelper against an ad parameter XML file that each test writes into a
 * temporary file. Link and Write compute the cs values the same way for every banner and for the
 * whole file, so a test gets a file that passes, or one that fails when a cs is given. The
 * constructor resets AdsHelper's static lists and callbacks before each test, and Dispose restores
 * the UI culture. Both steps are needed because AdsHelper state and the thread culture outlive a
 * single test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AlnoZa.Utils;
using Xunit;

namespace AlnoZa.Tests
{
    using AdsHelper = AlnoZa.Utils.AdsHelper;

    public class AdsHelperTests : IDisposable
    {
        /// <summary>
        /// Gathers the texts that AdsHelper hands to its error log callback.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        private readonly string file = Path.GetTempFileName();
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Counts calls of the AdsParamsRecieved callback; the tests expect one call per successful
        /// read and none on failure.
        /// </summary>
        private int received;

        public AdsHelperTests()
        {
            // xUnit builds a new instance per test, so clearing here keeps links read by an
            // earlier test out of this one.
            AdsHelper.bannerLinks.Clear();
            AdsHelper.whiteList.Clear();
            AdsHelper.blackListPatterns.Clear();
            AdsHelper.AdsParamsRecieved = () => received++;
            AdsHelper.SendWebBrowserErrorLog = errors.Add;
            BrareniaUrls.AdsParamsXml = file;
        }

        public void Dispose()
        {
            // Tests set the culture to pick language-specific links; restoring it keeps later
            // tests on the starting culture.
            Thread.CurrentThread.CurrentUICulture = culture;
            File.Delete(file);
        }

        private static long Hash(params string[] texts)
        {
            // Adds up the hash codes as long, so the order of the texts does not matter: Hash("1",
            // "0", "30") equals Hash("30", "1", "0").
            return texts.Sum(text => (long)text.GetHashCode());
        }

        /// <summary>An ad link whose cs attribute is right, as getAdsParams sums its attributes.</summary>
        private static string Link(string url, string var = null, string lang = null, string image = null, string size = "728x90")
        {
            var attributes = new[] { size.Split('x')[0], size.Split('x')[1], url, image, var, null, lang };
            long cs = Hash(attributes.Where(text => !string.IsNullOrEmpty(text)).ToArray());
            // A null var, language or image is formatted as an empty attribute.
            return string.Format("<AdsUrl url='{0}' width='{1}' height='{2}' var='{3}' language='{4}' image='{5}' cs='{6}' />\n",
                url, attributes[0], attributes[1], var, lang, image, cs);
        }

        /// <summary>Writes the ad parameters with the given banners; cs null puts the right checksum.</summary>
        private void Write(string links, string whiteList = "", long? cs = null)
        {
            // Only the banner links' cs values enter the file sum; the whitelist links and the
            // blacklist pattern do not.
            long linksCs = System.Xml.Linq.XElement.Parse("<r>" + links + "</r>").Elements().Sum(e => (long)e.Attribute("cs"));
            // The default sum hashes the AdsVisible, VpnOfferVisible and RotInt texts "1", "0" and
            // "30" and adds the banner sum.
            File.WriteAllText(file, "<AdsParams>\n<AdsVisible>1</AdsVisible>\n<VpnOfferVisible>0</VpnOfferVisible>\n<RotInt>30</RotInt>\n" + links +
                "<BlackList>\n<urlPattern>popup.example.net</urlPattern>\n</BlackList>\n<WhiteList>\n" + whiteList + "</WhiteList>\n" +
                "<cs>" + (cs ?? Hash("1", "0", "30") + linksCs) + "</cs>\n</AdsParams>\n");
        }

        [Fact]
        public void ReadsTheParametersAndSharesTheRestOfAHundred()
        {
            // The var 60 link keeps 60, and the two links without var are expected to share the
            // remaining 40 as 20 each. The single whitelist link gets all 100.
            Write(Link("http://a.example/big", var: "60") + Link("http://a.example/own", image: "http://a.example/own.png") +
                Link("http://a.example/small", size: "468x60"), Link("http://a.example/white", size: "468x60"));
            AdsHelper.getAdsParams();

            Assert.Equal(1, received);
            Assert.Empty(errors);
            Assert.True(AdsHelper.adsVisible);
            Assert.False(AdsHelper.vpnOfferVisible);
            Assert.Equal(30, AdsHelper.rotationPeriodInSec);
            Assert.Equal(new[] { "popup.example.net" }, AdsHelper.blackListPatterns);
            Assert.Equal(new uint[] { 60, 20, 20 }, AdsHelper.bannerLinks.Select(link => link.Frequency));
            // The link with an image is expected to be read as a BrareniaUrl, and it is the one
            // getRandomBrareniaLink returns.
            Assert.IsType<AdsHelper.BrareniaUrl>(AdsHelper.bannerLinks[1]);
            Assert.Equal(AdsHelper.LinkType.Small, AdsHelper.bannerLinks[2].Type);
            Assert.Equal(100u, AdsHelper.whiteList.Single().Frequency);
            Assert.Same(AdsHelper.bannerLinks[1], AdsHelper.getRandomBrareniaLink());
        }

        [Fact]
        public void PicksByFrequencyAmongTheLinksOfNoLanguageOrTheUiLanguage()
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            Write(Link("http://a.example/any", var: "60") + Link("http://a.example/de", lang: "de") + Link("http://a.example/fr", lang: "fr"));
            AdsHelper.getAdsParams();
            // This link is added after reading and never went through the file check. CheckHash
            // rejects it at index 3, and the Distinct check below shows it is never picked.
            AdsHelper.bannerLinks.Add(new AdsHelper.CommonAdsUrl(1, 2, "http://a.example/wrong-cs", 0, AdsHelper.LinkType.Big, null));

            // Under de-DE only the link without language and the de link may be picked; the fr
            // link never is.
            var picked = Enumerable.Range(0, 300).Select(i => AdsHelper.getRandomBannerLink().Url).ToList();
            Assert.Equal(new[] { "http://a.example/any", "http://a.example/de" }, picked.Distinct().OrderBy(url => url));
            // The bounds are 60% and 90% of the 300 picks, which leaves room for chance around the
            // share of the var 60 link.
            Assert.InRange(picked.Count(url => url.EndsWith("/any")), 180, 270);
            Assert.True(AdsHelper.CheckHash(AdsHelper.bannerLinks[0]));
            Assert.False(AdsHelper.CheckHash(AdsHelper.bannerLinks[3]));
        }

        [Theory]
        [InlineData("de-DE", "http://www.alnoza.com/de/")]
        [InlineData("pt-BR", "http://www.alnoza.com/br/")]
        [InlineData("en-US", "http://www.alnoza.com/")]
        public void TheInternalLinkHasTheLanguagePathPartAndAnImage(string culture, string start)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            // Repeated because the link is chosen at random; every pick needs the language path, a
            // filled-in {0} and a 728x90 image.
            for (int i = 0; i < 30; i++)
            {
                var link = AdsHelper.getRandomBrareniaInternalLink();
                Assert.StartsWith(start, link.Url);
                Assert.DoesNotContain("{0}", link.Url);
                Assert.Equal(new System.Drawing.Size(728, 90), link.image.Size);
            }
        }

        [Fact]
        public void AWrongChecksumHidesTheAdsAndReportsIt()
        {
            // A cs of 1 cannot match the computed sum, so the whole read fails.
            Write(Link("http://a.example/big"), cs: 1);
            AdsHelper.getAdsParams();
            Assert.False(AdsHelper.adsVisible);
            Assert.Equal(new[] { "Failed to read ads.xml" }, errors);
            Assert.Equal(0, received);
        }

        [Fact]
        public void AnUnreadableAddressSetsLastError()
        {
            // The folder does not exist, so the file cannot be read at all.
            BrareniaUrls.AdsParamsXml = Path.Combine(Path.GetTempPath(), "missing", "ads.xml");
            AdsHelper.getAdsParams();
            Assert.NotNull(AdsHelper.LastError);
            Assert.Equal(new[] { "Failed to read ads.xml" }, errors);
        }
    }
}
