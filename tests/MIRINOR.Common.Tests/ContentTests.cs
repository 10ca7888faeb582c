using MIRINOR.Common.Helpers;
using MIRINOR.Common.Manager;
using MIRINOR.Common.Model;
using MIRINOR.Stubs.Servers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MIRINOR.Common.Tests
{
    // The content update (UpgradeManager) from the stand-in content server, and the content it feeds.
    public class ContentTests : IDisposable
    {
        private readonly ContentServer server = new ContentServer();
        private readonly TestPlatform platform = TestPlatform.Register();
        private readonly string urlpath = UpgradeManager.urlpath;

        // The sample content shipped with the example.
        internal static readonly string SampleContent = FindSampleContent();

        public ContentTests()
        {
            Reset();
            UpgradeManager.urlpath = server.ContentUrl;
            // The key file sits one folder above the content folder. Without this key the
            // published data could not be decrypted, which
            // DataThatDoesNotMatchItsVersionOrKeyIsRefused checks by clearing it.
            SecurityHelperBase.ContentKey = File.ReadAllText(Path.Combine(SampleContent, "..", "content-key.txt"));
        }

        public void Dispose()
        {
            UpgradeManager.urlpath = urlpath;
            Reset();
            server.Dispose();
            Directory.Delete(platform.BasePath, true);
        }

        private static string FindSampleContent()
        {
            var dir = AppContext.BaseDirectory;
            // Walks up from the test output folder to the first ancestor that holds an examples
            // folder. At the file system root GetDirectoryName gives null and Path.Combine throws,
            // so a checkout without the examples fails here.
            while (!Directory.Exists(Path.Combine(dir, "examples")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "examples", "ContentExample", "content");
        }

        private static void Reset()
        {
            // Sets each static the tests touch back to empty: the versions and the range flag,
            // each manager's list (null) and the two HTML texts ("").
            UpgradeManager.curversion = null;
            UpgradeManager.serverversion = null;
            HotspotManager.SetHotspots(null);
            HotspotManager.hasRange = false;
            FaqManager.SetFaqs(null);
            NewsManager.SetNews(null);
            ContactManager.SetContacts(null);
            CountryCodeManager.SetCountryCodes(null);
            ESSAOperatorsManager.SetESSAOperators(null);
            TOCManager.SetTOC("");
            PrivacyPolicyManager.SetPrivPolicy("");
        }

        private static JObject Sample(string version)
        {
            // Reads the sample afresh on each call and changes only version, so a test can publish
            // versions that differ from the saved one.
            var json = JObject.Parse(File.ReadAllText(Path.Combine(SampleContent, "content.json")));
            json["version"] = version;
            return json;
        }

        // Updates from the stand-in, then drops what is in memory so that the managers read the saved files.
        private void Update()
        {
            server.Load(SampleContent);
            Assert.True(UpgradeManager.PrepareSystem(true));
            Reset();
        }

        private string Saved(string name) => Path.Combine(platform.BasePath, name);

        [Fact]
        public void OnlineUpdateSavesTheContentAndLaterVersionsReplaceIt()
        {
            server.Load(SampleContent);
            Assert.True(UpgradeManager.HasUpgrade());
            Assert.True(UpgradeManager.PrepareSystem(true));

            Assert.Equal("2.0.0.1", UpgradeManager.GetVersion().version);
            Assert.True(UpgradeManager.isSetupDone());
            Assert.Contains("(2.0.0.1)", (string)platform.Values["LAST UPDATED"]);
            Assert.True(File.Exists(Saved("news1.png")));
            // The prompt carries the size Publish put in version.txt, data.Length / 1024 + 1 in
            // KB; for example, 2500 characters give "3 KB".
            Assert.Contains("KB) over the mobile network", UpgradeManager.getDownloadPromptMessage());
            Reset();
            // After Reset the managers reload from the saved files, which give 5 hotspots and
            // "+65" as the first country code.
            Assert.Equal(5, HotspotManager.GetHotspots().Count);
            Assert.Equal("+65", CountryCodeManager.GetCountryCodes().countryCodeItems[0].countrycode);
            // With the saved and served versions equal, no upgrade is reported, and PrepareSystem
            // still succeeds.
            Assert.False(UpgradeManager.HasUpgrade());
            Assert.True(UpgradeManager.PrepareSystem(true));

            var next = Sample("2.0.0.2");
            // The next version keeps only the first FAQ, so a single FAQ afterwards shows the old
            // list was replaced, not merged.
            next["faqs"] = new JArray(next["faqs"][0]);
            server.Publish(next.ToString());
            Assert.True(UpgradeManager.HasUpgrade());
            Assert.True(UpgradeManager.PrepareSystem(true));
            Assert.Equal("2.0.0.2", UpgradeManager.GetVersion().version);
            Assert.Single(FaqManager.GetFaq());
        }

        [Fact]
        public void OfflineUpdateReadsTheBundledData()
        {
            platform.Online = false;
            // Offline and with no bundled data, the update fails.
            Assert.False(UpgradeManager.PrepareSystem(true));

            Directory.CreateDirectory(Path.Combine(platform.BundlePath, "Content"));
            // Bundled data in the same encrypted form the server publishes is then read offline as
            // version 1.0.1.5.
            File.WriteAllText(Path.Combine(platform.BundlePath, "Content", "data.txt"), ContentServer.Prepare(Sample("1.0.1.5").ToString()));
            Assert.True(UpgradeManager.PrepareSystem(true));
            Assert.Equal("1.0.1.5", UpgradeManager.GetVersion().version);
            Assert.Equal(new[] { "Getting Started", "Connecting" }, FaqManager.GetCategories());
        }

        [Fact]
        public void DataThatDoesNotMatchItsVersionOrKeyIsRefused()
        {
            server.Publish(Sample("2.0.0.1").ToString(), "2.0.0.2");
            Assert.False(UpgradeManager.PrepareSystem(true));
            Assert.False(File.Exists(Saved("version.txt")));

            var data = JObject.Parse(server.Publish(Sample("2.0.0.3").ToString()));
            // yW now carries a different key, correctly RSA-encrypted, so jC cannot be decrypted
            // with it: the update fails and no hotspots are loaded.
            data["yW"] = SecurityHelper.Instance.EncryptRSA("another key", SecurityHelper.Instance.DecodeX509PublicKey(ContentServer.PublicKey).ExportParameters(false));
            server.Put("data.txt", System.Text.Encoding.UTF8.GetBytes(data.ToString()));
            Assert.False(UpgradeManager.PrepareSystem(true));
            Assert.False(File.Exists(Saved("version.txt")));
            Assert.Empty(HotspotManager.GetHotspots());

            server.Publish(Sample("2.0.0.4").ToString());
            SecurityHelperBase.ContentKey = null; // none built in
            // Even correct data is refused without a content key.
            Assert.False(UpgradeManager.PrepareSystem(true));
        }

        [Fact]
        public void NewsImagesAreSavedOnlyInsideTheContentFolder()
        {
            var image = File.ReadAllBytes(Path.Combine(SampleContent, "news1.png"));
            // A unique file name under the system temp folder, given as an absolute path outside
            // the content folder.
            var outside = Path.Combine(Path.GetTempPath(), "wsg-" + Guid.NewGuid().ToString("N") + ".png");
            server.Put("news1.png", image);
            server.Put(outside, image);
            // The server serves both names, but only the relative one may be written, under the
            // content folder; the absolute path must not be created.
            UpgradeManager.DownloadNews(new List<NewsItem> { new NewsItem { imageurl = "news1.png" }, new NewsItem { imageurl = outside } });
            Assert.Equal(image, File.ReadAllBytes(Saved("news1.png")));
            Assert.False(File.Exists(outside));
        }

        [Fact]
        public void HotspotsAreFoundBySearchAndNearby()
        {
            // Before any update there are no hotspots to search.
            Assert.Empty(HotspotManager.GetHotspotGroupsBySearch("ORCHARD"));
            Update();
            Assert.Equal("Orchard Library", Assert.Single(HotspotManager.GetAdHocGroups(1.3007m, 103.8396m)).location);
            var orchard = Assert.Single(HotspotManager.GetHotspotGroupsBySearch("ORCHARD"));
            // The matching group holds two hotspots, and its first item counts two nearby.
            Assert.Equal(2, orchard.count);
            Assert.Equal(2, orchard.items[0].nearby);
            // A postal code matches as well.
            Assert.Single(HotspotManager.GetHotspotGroupsBySearch("229495"));
            Assert.Empty(HotspotManager.GetHotspotGroupsBySearch("hawker"));
            // "hawker" is found only when the second argument is true.
            Assert.Single(HotspotManager.GetHotspotGroupsBySearch("hawker", true));

            var near = HotspotManager.GetNearbyHotspotGroups(1.3040, 103.8320);
            // Nearby groups come nearest first. A range of 772 is shown in metres, and 2534 as
            // "2.534 km away".
            Assert.Equal(new[] { "Somerset Youth Park", "Orchard Library" }, near.Select(g => g.location));
            Assert.Equal("772 m away", HotspotManager.GetDistance(near[0].range));
            // Nothing within 1 km: the search widens until it finds Jurong East, 2.5 km away.
            var jurong = HotspotManager.GetNearbyHotspotGroups(1.3331, 103.7650);
            Assert.Equal("Jurong East MRT", Assert.Single(jurong).location);
            Assert.Equal("2.534 km away", HotspotManager.GetDistance(jurong[0].range));
            // A point about 50 m from the last one gives back the same list instance, so the
            // earlier result is reused.
            Assert.Same(jurong, HotspotManager.GetNearbyHotspotGroups(1.3335, 103.7652));
            // A point with no hotspot in reach gives an empty list, and a range of -1 gives an
            // empty string.
            Assert.Empty(HotspotManager.GetNearbyHotspotGroups(1.45, 104.0));
            Assert.Equal("", HotspotManager.GetDistance(-1));
        }

        [Fact]
        public void FaqCategoriesSearchAndAnswers()
        {
            Update();
            Assert.StartsWith("Register in the app", FaqManager.GetAnswer("Getting Started", "How do I register?"));
            Assert.Equal(new[] { "What is Wireless@SG?", "How do I register?" }, FaqManager.GetCategoryGroups()["Getting Started"]);
            // The search term is padded with spaces and still matches, so the test expects it to
            // be trimmed; it is found in both categories.
            var found = FaqManager.GetCategoriesBySearch(" Wi-Fi ");
            Assert.Equal(new[] { "Getting Started", "Connecting" }, found.GetCategories());
            Assert.Equal(new[] { "Why can I not connect?" }, found.GetSubCategories("Connecting"));
            // A question asked under the wrong category gives "".
            Assert.Equal("", FaqManager.GetAnswer("Connecting", "How do I register?"));
        }

        [Fact]
        public void NewsAreFilteredOrderedAndMarkedRead()
        {
            var now = DateTime.Now;
            // Set directly, without an update, to cover each combination of dates and levels.
            NewsManager.SetNews(new List<NewsItem>
            {
                new NewsItem { id = 9001, title = "old", timestart = now.AddDays(-9).ToUnixDate() },
                new NewsItem { id = 9002, title = "newer", level = "Urgent", timestart = now.AddDays(-2).ToUnixDate() },
                new NewsItem { id = 9003, title = "high", level = NewsItem.HIGH_PRIORITY, timestart = now.AddDays(-20).ToUnixDate() },
                new NewsItem { id = 9004, title = "ended", timestart = now.AddDays(-9).ToUnixDate(), timeend = now.AddDays(-1).ToUnixDate() },
                new NewsItem { id = 9005, title = "coming", timestart = now.AddDays(1).ToUnixDate() },
                new NewsItem { id = 9006, title = "ending", timestart = now.AddDays(-1).ToUnixDate(), timeend = now.AddDays(1).ToUnixDate() }
            });
            var news = NewsManager.GetNews();
            // Ended (9004) and not-yet-started (9005) items are left out. The high-priority item
            // comes first even though it is the oldest, and the rest follow by start date, newest
            // first (-1, -2 and -9 days).
            Assert.Equal(new[] { "high", "ending", "newer", "old" }, news.Select(n => n.title));
            // "newer" had level "Urgent" and comes back as normal priority.
            Assert.Equal(NewsItem.NORMAL_PRIORITY, news[2].level);

            // Four items are shown and unread. Marking 9002 lowers the count to 3, while marking
            // 9004, which is not shown, changes nothing but is still stored in the newsread
            // setting.
            Assert.Equal(4, NewsManager.GetUnreadCount());
            NewsManager.MarkRead(9002);
            NewsManager.MarkRead(9004);
            Assert.True(NewsManager.IsRead(9002));
            Assert.False(NewsManager.IsRead(9001));
            Assert.Equal(3, NewsManager.GetUnreadCount());
            Assert.Contains("9004", (string)platform.Values["newsread"]);
        }

        [Fact]
        public void ContactsFallBackToDefaultsAndGiveTheirImages()
        {
            Update();
            Assert.Equal(2, ContactManager.GetContacts().Count);
            // The operator's image is expected to be the same bytes as news1.png in the sample,
            // and an operator without an image gives "".
            var image = ContactManager.GetContactImage(ContactManager.GetImageStringFromOperatorName("Singtel"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(SampleContent, "news1.png")), image);
            Assert.Equal("", ContactManager.GetImageStringFromOperatorName("Starhub"));

            // An empty saved contact list makes ContactManager return ContactItem's defaults
            // instead.
            File.WriteAllText(Saved("Content/contacts.json"), "[]");
            ContactManager.SetContacts(null);
            Assert.Equal(ContactItem.GetDefaults().Select(c => c.operatorname), ContactManager.GetContacts().Select(c => c.operatorname));
        }

        [Fact]
        public void EssaOperatorsWithoutAnApiAreSuspendedOrDropped()
        {
            ESSAOperatorsManager.SetESSAOperators(new List<ESSAOperatorsItem>
            {
                new ESSAOperatorsItem { operatorname = "M1", apiset = "M1_API_SET", contactmapping = 1, enableoperator = "Enabled" },
                new ESSAOperatorsItem { operatorname = "Old M1", apiset = "OLD_API_SET", contactmapping = 1, enableoperator = "Enabled" },
                new ESSAOperatorsItem { operatorname = "Gone", apiset = "OLD_API_SET", contactmapping = 99, enableoperator = "Enabled" },
                new ESSAOperatorsItem { operatorname = "SIMBA", apiset = "TPG_API_SET", contactmapping = 99, enableoperator = "Enabled" }
            });
            // Expected for these cases: an operator whose API set is known stays. One with an
            // unknown set is kept as Suspended when contactmapping is 1 and dropped when it is 99.
            // Mapping 99 with a known set stays Enabled.
            var operators = ESSAOperatorsManager.GetESSAOperators();
            Assert.Equal(new[] { "M1:Enabled", "Old M1:Suspended", "SIMBA:Enabled" }, operators.Select(o => o.operatorname + ":" + o.enableoperator));
        }

        [Fact]
        public void TermsAndPrivacyPolicyAreCleaned()
        {
            Update();
            // Exact strings are compared, so any change to the sample's terms or to the cleaning
            // shows up here.
            Assert.Equal("<h1>Terms of Use</h1><p>Use \"Wireless@SG\" lawfully.</p>", TOCManager.GetTOC());
            Assert.Equal("<h1>Privacy Policy</h1><p>Your mobile number is used to register you.</p>", PrivacyPolicyManager.GetPrivPolicy());
        }
    }
}
