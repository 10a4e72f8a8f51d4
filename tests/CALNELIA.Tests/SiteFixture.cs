/*
 * Starts the web site as a child process once for all test classes in the "site" collection and
 * hands out Browser clients bound to it. The constructor builds a fresh data directory and passes
 * the ports and that directory to the run-site script through environment variables. It also
 * shares the directory with the test process, then polls the login page until it answers 200.
 * Browser wraps one HttpClient with a cookie container, so the signed-in session and anti-forgery
 * flow carry across calls, and it keeps each response in Last for status and URI checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using CALNELIA.DTO;
using CALNELIA.Service;
using CALNELIA.Utility.Enum;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>
    /// Starts the built site once (run-site on port 8090 or CALNELIA_TEST_PORT, fresh database) for all HTTP tests.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public const string Admin = "admin", AdminPassword = "Admin@12345";
        /// <summary>
        /// Read once per process. An unset variable gives 8090, and the FastCGI port passed to the
        /// script is this value plus 1000, here 9090.
        /// </summary>
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("CALNELIA_TEST_PORT") ?? "8090");
        public readonly Uri BaseUri = new Uri("http://127.0.0.1:" + Port + "/");
        private readonly Process _site;

        /// <summary>A form's fields from name, value pairs.</summary>
        public static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            // Even positions are names and odd positions are values, so Form("a","1","b","2")
            // gives a=1 and b=2. A repeated name keeps its last value, and an odd count throws
            // IndexOutOfRangeException on the last name.
            for (var i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }

        /// <summary>Runs the action with the setting at the value, then sets it back.</summary>
        public static void WithSetting(SettingKeyEnum key, string value, Action action)
        {
            // The old value is read before the update, so the finally block restores it even when
            // the action throws. Both writes go through the service layer straight to the site's
            // database, not over HTTP.
            var settings = ServiceManagerFactory.CreateSettingService();
            var old = settings.GetStringValue(key);
            settings.UpdateSetting(new SettingDTO { Key = key.ToString(), Value = value });
            try { action(); }
            finally { settings.UpdateSetting(new SettingDTO { Key = key.ToString(), Value = old }); }
        }

        public SiteFixture()
        {
            // Five levels up from the test output directory is taken as the folder that holds
            // run-site.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            // A new temporary directory for each run gives the site an empty database and an empty
            // logs folder.
            var data = Path.Combine(Path.GetTempPath(), "calnelia-test-" + Guid.NewGuid().ToString("N"));
            var info = new ProcessStartInfo("bash", Path.Combine(root, "run-site")) { UseShellExecute = false };
            info.EnvironmentVariables["PORT"] = Port.ToString();
            info.EnvironmentVariables["FCGI_PORT"] = (Port + 1000).ToString();
            info.EnvironmentVariables["CALNELIA_DATA"] = data;
            // the tests' own services (PowerContext) open the site's database
            AppDomain.CurrentDomain.SetData("DataDirectory", data);
            _site = Process.Start(info);
            // Polls up to 120 times, one second apart, so about two minutes. A refused connection
            // comes out of .Result as an AggregateException and only means the site is not up yet.
            for (var i = 0; i < 120; i++)
            {
                try
                {
                    using (var client = new HttpClient())
                        if (client.GetAsync(new Uri(BaseUri, "Account/Login")).Result.StatusCode == HttpStatusCode.OK) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(1000);
            }
            throw new TimeoutException("the site did not start");
        }

        /// <summary>
        /// A client that keeps its cookies, signed in when a user name is given.
        /// </summary>
        public Browser Open(string userName = null, string password = null)
        {
            var browser = new Browser(BaseUri);
            if (userName != null) browser.SignIn(userName, password);
            return browser;
        }

        public void Dispose()
        {
            // run-site stops the servers it started when it ends (SIGTERM runs its EXIT trap)
            if (_site.HasExited) return;
            Process.Start("kill", _site.Id.ToString())?.WaitForExit();
            // Waits up to 15 seconds for the script to finish its own cleanup.
            _site.WaitForExit(15000);
        }
    }

    public sealed class Browser : IDisposable
    {
        private readonly HttpClient _client;

        public Browser(Uri baseUri)
        {
            // Redirects are followed, so Last holds the final response, and its RequestMessage
            // shows the URI the site ended on.
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = baseUri };
        }

        public HttpResponseMessage Last { get; private set; }

        public string Get(string url)
        {
            // Blocks on the task, and every call replaces Last.
            Last = _client.GetAsync(url).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Posts the fields as a form, with the anti-forgery token of the page at formUrl.
        /// </summary>
        public string Post(string url, IDictionary<string, string> fields, string formUrl = null)
        {
            var values = new Dictionary<string, string>(fields);
            // Fetches the form page first (formUrl, or the target itself) and copies its hidden
            // token; a page without one is posted without a token. The pattern needs the
            // attributes in the order name, type, value.
            var page = Get(formUrl ?? url);
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            if (token.Success) values["__RequestVerificationToken"] = token.Groups[1].Value;
            Last = _client.PostAsync(url, new FormUrlEncodedContent(values)).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Sends the content exactly as given, with no token lookup.
        /// </summary>
        public string Post(string url, HttpContent content)
        {
            Last = _client.PostAsync(url, content).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        public string Send(HttpMethod method, string url, string json)
        {
            // The body is sent as UTF-8 JSON; this serves verbs such as DELETE that the other
            // helpers can't send.
            Last = _client.SendAsync(new HttpRequestMessage(method, url) { Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json") }).Result;
            return Last.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts the fields and one file as multipart/form-data.</summary>
        public string Upload(string url, IDictionary<string, string> fields, string fileName, byte[] file)
        {
            var content = new MultipartFormDataContent();
            foreach (var f in fields) content.Add(new StringContent(f.Value), f.Key);
            // The file part is always named "file" and carries the given file name.
            content.Add(new ByteArrayContent(file), "file", fileName);
            return Post(url, content);
        }

        public byte[] GetBytes(string url)
        {
            Last = _client.GetAsync(url).Result;
            return Last.Content.ReadAsByteArrayAsync().Result;
        }

        /// <summary>
        /// Posts to the login form with its token. The session cookie lands in the container, so
        /// later calls on this Browser are signed in.
        /// </summary>
        public string SignIn(string userName, string password) =>
            Post("Account/Login", new Dictionary<string, string> { ["userName"] = userName, ["password"] = password });

        public void Dispose() => _client.Dispose();
    }

    /// <summary>
    /// Every class marked [Collection("site")] shares one SiteFixture instance, and xUnit runs the
    /// tests of one collection one after another.
    /// </summary>
    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
