/*
 * Runs the manifest service against the in-memory framework pieces, saving editor forms with
 * SaveManifest and checking what GetManifest, GetManifestJson and CacheManifest return for a
 * domain. Each request context is built per domain id, with "/site" as its path base. EntityHelper
 * keeps its rows in a static list for the whole process, so stored forms outlive a test and each
 * test uses domain ids no other test touches. Each test instance gets its own temporary folder,
 * which holds the domain icons and the public output; Dispose deletes it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraNo.Cms.Domain;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Media;
using QuaraNo.Common;
using QuaraNo.Orm;
using SkiaSharp;
using Xunit;

namespace QuaraNo.Cms.Manifest.Common.Tests
{
    /// <summary>
    /// The service joined to the framework stand-ins as the example program joins it. The stand-in's
    /// table is kept for the process, so each test uses domain ids of its own.
    /// </summary>
    public class CmsDomainManifestServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets a fresh folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly ApplicationInfo _applicationInfo;
        private readonly CmsDomainManifestService _service;

        public CmsDomainManifestServiceTests()
        {
            _applicationInfo = new ApplicationInfo(Path.Combine(_folder, "public"));
            // The icon service looks for "<domain id>.png" directly in _folder, the folder where
            // the icon test writes 111.png.
            _service = new CmsDomainManifestService(new CmsKeyValueStoreHelper(), new MediaHelper(_applicationInfo), NullLogger<CmsDomainManifestService>.Instance, new CmsDomainIconService(_folder));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private CmsRequestContext Context(uint fkDomain)
        {
            var httpContext = new DefaultHttpContext();
            // The icon test expects every icon src to begin with this base.
            httpContext.Request.PathBase = "/site";
            return new CmsRequestContext(httpContext, new DomainEntity { Id = fkDomain }, _applicationInfo);
        }

        private static ManifestViewModel Form(uint? fkDomain)
        {
            return new ManifestViewModel { FkDomain = fkDomain, id = "/", name = "News", start_url = "/", scope = "/" };
        }

        private JObject ManifestJson(uint fkDomain)
        {
            return JObject.Parse(_service.GetManifestJson(Context(fkDomain)));
        }

        [Fact]
        public void SavedFormLoadsBack()
        {
            var form = new ManifestViewModel { FkDomain = 101, id = "/app", name = "News", short_name = "N", display = ManifestDisplay.fullscreen, theme_color = "#000", background_color = "#fff", description = "Daily" };
            // The form is saved under request domain 100 but carries FkDomain 101, and the checks
            // below find it only under 101, so the stored form is keyed by the form's FkDomain.
            _service.SaveManifest(Context(100), form);

            // The loaded form is expected to carry "/" for start_url and scope, where the saved
            // form left them null.
            form.start_url = form.scope = "/";
            Assert.Equal(JsonConvert.SerializeObject(form), JsonConvert.SerializeObject(_service.GetManifest(Context(100), 101)));
            Assert.Equal(JsonConvert.SerializeObject(form), JsonConvert.SerializeObject(_service.GetManifest(Context(101))));
            Assert.Null(_service.GetManifest(Context(102)));
            // A form with no FkDomain is expected to throw rather than be stored.
            Assert.Throws<NullReferenceException>(() => _service.SaveManifest(Context(101), Form(null)));
        }

        [Fact]
        public void PublicJsonHasIconsMadeFromTheDomainIcon()
        {
            // A 300x200 icon is written for domain 111 only. With ZOOM, the 192 icon scales by
            // max(192/300, 192/200) = 0.96 to 288x192 and keeps the centre 192 columns.
            using (var bitmap = new SKBitmap(300, 200))
            using (var stream = File.Create(Path.Combine(_folder, "111.png")))
            {
                bitmap.Erase(SKColors.Teal);
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
            }

            _service.SaveManifest(Context(111), Form(111));
            _service.SaveManifest(Context(112), Form(112));

            var icons = ManifestJson(111)["icons"];
            Assert.Equal(new[] { 48, 72, 96, 128, 144, 152, 168, 192, 384, 512 }.Select(size => $"{size}x{size}"), icons.Select(icon => (string)icon["sizes"]));
            Assert.All(icons, icon => Assert.Equal("image/png", (string)icon["type"]));
            // Index 7 of the size list is 192.
            var src = (string)icons[7]["src"];
            Assert.StartsWith("/site/", src);
            // Cutting "/site/" off the src should leave a path under PublicPath. For 111.png,
            // MediaHelper writes the 192 icon as cache/thumbnails/111_192x192.png.
            using var codec = SKCodec.Create(Path.Combine(_applicationInfo.PublicPath, src.Substring("/site/".Length)));
            Assert.Equal((SKEncodedImageFormat.Png, 192, 192), (codec.EncodedFormat, codec.Info.Width, codec.Info.Height));
            // Domain 112 has no icon file, so its icons array is empty. Domain 113 was never
            // saved, so its JSON is null.
            Assert.Empty(ManifestJson(112)["icons"]);
            Assert.Null(_service.GetManifestJson(Context(113)));
        }

        [Fact]
        public void CacheKeepsNewestRowAndShowsASaveAtOnce()
        {
            using (var helper = EntityHelper.Create())
            {
                // The newer row is inserted first. Newest orders by DateModified, descending, so
                // insertion order does not decide which row wins.
                helper.Insert(new StorageEntity { FkDomain = 121, Label = _service.ManifestKey, Value = "{\"name\":\"newer\"}", DateModified = new DateTime(2026, 2, 1) });
                helper.Insert(new StorageEntity { FkDomain = 121, Label = _service.ManifestKey, Value = "{\"name\":\"older\"}", DateModified = new DateTime(2026, 1, 1) });
            }

            // CacheManifest returns a map of forms keyed by domain id.
            Assert.Equal("newer", _service.CacheManifest(Context(121))[121].name);

            _service.SaveManifest(Context(121), Form(121));
            // The test expects the saved name at once, not the "newer" value the cache has just
            // loaded.
            Assert.Equal("News", (string)ManifestJson(121)["name"]);
        }

        [Fact]
        public void OrientationAndMinimalUiLoadBackAsSaved()
        {
            var form = Form(141);
            form.orientation = ManifestOrientation.landscape;
            form.display = ManifestDisplay.minimalUi;
            _service.SaveManifest(Context(141), form);

            var loaded = _service.GetManifest(Context(141));
            Assert.Equal((ManifestOrientation.landscape, ManifestDisplay.minimalUi), (loaded.orientation, loaded.display));
            var json = _service.GetManifestJson(Context(141));
            Assert.Contains("\"orientation\":\"landscape\"", json);
            // ManifestDisplay.minimalUi is expected to appear in the JSON as "minimal-ui", and
            // orientation as its name.
            Assert.Contains("\"display\":\"minimal-ui\"", json);
        }

        [Theory]
        [InlineData(ManifestDisplay.fullscreen, "fullscreen")]
        [InlineData(ManifestDisplay.standalone, "standalone")]
        [InlineData(ManifestDisplay.minimalUi, "minimal-ui")]
        [InlineData(ManifestDisplay.browser, "browser")]
        [InlineData(null, "browser")]
        public void DisplayIsWrittenAsManifestText(ManifestDisplay? display, string text)
        {
            Assert.Equal(text, _service.ManifestDisplayString(display));
        }

        [Fact]
        public void SaveKeepsStoredRelatedApplications()
        {
            using (var helper = EntityHelper.Create())
            {
                var related = new List<ManifestRelatedApplications> { new ManifestRelatedApplications { platform = "play", url = "https://shop.test/app" } };
                // The list goes straight into the store under ManifestKey. The test expects a
                // later save from the editor form to keep it.
                _service.KeyValueStoreHelper.SetSerialized(helper, 131, _service.ManifestKey, new ManifestModel { related_applications = related });
            }

            _service.SaveManifest(Context(131), Form(131));
            Assert.Equal("play", (string)ManifestJson(131)["related_applications"][0]["platform"]);
        }
    }
}
