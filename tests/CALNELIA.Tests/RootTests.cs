/*
 * Checks parts of the site that sit outside single modules: TempData kept in Redis, the cache
 * browser, image upload and the error page. Each test opens its own signed-in Browser from the
 * shared SiteFixture and disposes it at the end. Two tests also reach Redis directly from the test
 * process, through RedisConnection and CacheHelper, to check or prepare what the site sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using CALNELIA.Redis;
using CALNELIA.Redis.Cache;
using CALNELIA.Utility.Enum;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>The root parts: TempData in Redis, the cache browser, image upload, the error page.</summary>
    [Collection("site")]
    public class RootTests
    {
        private readonly SiteFixture _site;

        public RootTests(SiteFixture site) => _site = site;

        [Fact]
        public void TempDataWrittenByOneRequestIsReadByTheNextThroughRedis()
        {
            using (var browser = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                browser.Get("Home/Set");
                // The TempData key joins the data directory set by SiteFixture and the user name.
                // Each run has a fresh directory, so its keys don't collide with those of other
                // runs.
                Assert.True(RedisConnection.Database((int)DatabaseIndexEnum.Session).KeyExists("TempData:" + AppDomain.CurrentDomain.GetData("DataDirectory") + ":" + SiteFixture.Admin));
                var page = browser.Get("Home/Get");
                Assert.Contains("Hello World", page);
                Assert.Contains("1234", page);
                // TempData is removed once it has been read, so a second Get no longer shows the
                // value.
                Assert.DoesNotContain("Hello World", browser.Get("Home/Get"));
            }
        }

        [Fact]
        public void CacheBrowserListsReadsAndRemovesAKey()
        {
            // The GUID keeps the key unique, while the cachetest: prefix lets the Search pattern
            // find it.
            var key = "cachetest:" + Guid.NewGuid().ToString("N");
            // Written from the test process; the site reads the same Redis, so its cache browser
            // lists the key.
            CacheHelper.GetInstance().Set(key, "value-" + key);
            using (var browser = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                Assert.Contains(key, browser.Get("Cache/Search?pattern=cachetest:*"));
                Assert.Contains("value-" + key, browser.Get("Cache/Value?key=" + key));
                browser.Send(HttpMethod.Delete, "Cache/Remove?key=" + key, "{}");
                Assert.DoesNotContain(key, browser.Get("Cache/Search?pattern=cachetest:*"));
            }
        }

        [Fact]
        public void UploadedImageIsServedFromTheAnsweredUrl()
        {
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
            using (var browser = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                // The answer is a JSON string, so its quotes are trimmed before the URL is used.
                // The leading slash is then removed so the path resolves against the Browser's
                // base address.
                var url = browser.Upload("ImageUpload/Save", new Dictionary<string, string> { ["Category"] = "Face" }, "a.png", png).Trim('"');
                Assert.StartsWith("/Images/Face/", url);
                Assert.Equal(png, browser.GetBytes(url.TrimStart('/')));
                // The same bytes under a .txt name are refused, so the check depends on the file
                // name and not only on the content.
                Assert.Contains("不是图片", browser.Upload("ImageUpload/Save", new Dictionary<string, string> { ["Category"] = "Face" }, "a.txt", png));
            }
        }
    
        [Fact]
        public void FailingRequestIsAnsweredByTheErrorPageWithTheMarkerThatIsLogged()
        {
            using (var browser = _site.Open(SiteFixture.Admin, SiteFixture.AdminPassword))
            {
                // dbIndex=99 makes the request fail with status 500. The page shows a 12-hex-digit
                // marker, and some file in the data directory's logs folder must contain "marker"
                // followed by that value.
                var page = browser.Get("Cache/Value?key=x&dbIndex=99");
                Assert.Equal(System.Net.HttpStatusCode.InternalServerError, browser.Last.StatusCode);
                var marker = System.Text.RegularExpressions.Regex.Match(page, "500 错误，请联系管理员并提供以下标识符 ([0-9a-f]{12})");
                Assert.True(marker.Success, page);
                var logs = System.IO.Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "logs");
                Assert.Contains(System.IO.Directory.GetFiles(logs), f => System.IO.File.ReadAllText(f).Contains("marker " + marker.Groups[1].Value));
                // An unknown route answers 404, not the 500 error page.
                browser.Get("Nowhere/Page");
                Assert.Equal(System.Net.HttpStatusCode.NotFound, browser.Last.StatusCode);
            }
        }
    }
}
