using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// Part 006 served as its README starts it (006_ConnectivityWebClient/run-site.sh), on ports of
    /// its own, with the tests' vault server store.
    /// </summary>
    public class WebClientSite : IDisposable
    {
        /// <summary>The site's port: 18090, or the environment's WEBCLIENT_TEST_PORT (for runs side by side).</summary>
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("WEBCLIENT_TEST_PORT") ?? "18090");
        /// <summary>The site's address: run-site.sh serves it in the virtual directory /WebClient/.</summary>
        public static readonly string Address = "http://127.0.0.1:" + Port + "/WebClient/";
        /// <summary>
        /// The directory holding the two servers' pid files, which Dispose reads.
        /// </summary>
        private readonly string m_run = "/tmp/webclient-" + Port;
        /// <summary>The answer to the first request, for the sign-in page by its own name.</summary>
        public static HttpStatusCode FirstAnswer;

        public WebClientSite()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output directory to the folder holding Connectivity.sln.
            while (!System.IO.File.Exists(Path.Combine(root, "Connectivity.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var start = new ProcessStartInfo("bash", Path.Combine(root, "006_ConnectivityWebClient", "run-site.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["WEB_PORT"] = Port.ToString();
            // FastCGI listens 1000 above the site: 18090 gives 19090.
            start.EnvironmentVariables["FASTCGI_PORT"] = (Port + 1000).ToString();
            // the site's store is then <XDG_DATA_HOME>/VaultServer/VaultServer.xml, the tests' own
            start.EnvironmentVariables["XDG_DATA_HOME"] = AppDomain.CurrentDomain.BaseDirectory;
            // The script returns once it has started the servers. They keep running until Dispose
            // kills them by their pid files.
            using (Process script = Process.Start(start))
                script.WaitForExit();
            // nginx answers 502 until Mono's FastCGI server listens
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                // Up to 60 tries, one second apart. A refused connection comes wrapped in an
                // AggregateException from .Result.
                for (int attempt = 0; attempt < 60; attempt++)
                {
                    try
                    {
                        FirstAnswer = client.GetAsync(Address + "Login.aspx").Result.StatusCode;
                        if (FirstAnswer != HttpStatusCode.BadGateway)
                            break;
                    }
                    catch (AggregateException)
                    {
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            foreach (string pid in new[] { "fastcgi.pid", "nginx.pid" })
                Process.Start("bash", "-c \"kill $(cat " + m_run + "/" + pid + ")\"").WaitForExit();
        }
    }

    /// <summary>A browser's session with the site: its cookies, and the pages it asks for and posts.</summary>
    public abstract class SiteClient
    {
        protected readonly CookieContainer m_cookies = new CookieContainer();
        protected readonly HttpClient m_client;

        protected SiteClient()
        {
            // Redirects are not followed, so tests can see and check each Location. Cookies carry
            // the session from one request to the next.
            m_client = new HttpClient(new HttpClientHandler { CookieContainer = m_cookies, AllowAutoRedirect = false })
            {
                BaseAddress = new Uri(WebClientSite.Address),
                Timeout = TimeSpan.FromMinutes(2)
            };
        }

        protected HttpResponseMessage Send(string url, HttpContent post = null)
        {
            return post == null ? m_client.GetAsync(url).Result : m_client.PostAsync(url, post).Result;
        }

        protected string Get(string url, out string location)
        {
            HttpResponseMessage response = Send(url);
            // Null when the answer is not a redirect.
            location = response.Headers.Location == null ? null : Relative(response.Headers.Location);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>A location the site answers, relative to the site's address.</summary>
        protected string Relative(Uri location)
        {
            string site = m_client.BaseAddress.AbsolutePath;
            // "/WebClient/default.aspx" gives "default.aspx". A location outside the site is left
            // as it is.
            return location.OriginalString.StartsWith(site) ? location.OriginalString.Substring(site.Length) : location.OriginalString;
        }

        protected string Get(string url)
        {
            string location;
            string body = Get(url, out location);
            // A page asked for this way must be served directly, not redirected.
            Assert.Null(location);
            return body;
        }

        /// <summary>Follows the redirects from the URL and returns where they end.</summary>
        protected string Follow(string url, out string body)
        {
            string location = url;
            do
            {
                // A leading "/" would resolve against the host root and lose /WebClient/, so it is
                // trimmed.
                url = location.TrimStart('/');
                body = Get(url, out location);
            }
            while (location != null);
            return url;
        }

        /// <summary>The hidden fields of a page's form.</summary>
        protected static Dictionary<string, string> Fields(string page)
        {
            // Matches only hidden inputs written in the order type, name, id, value. A repeated
            // name makes ToDictionary throw.
            return Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        }

        /// <summary>The links of a page that post it back, by their texts.</summary>
        protected static Dictionary<string, string> Actions(string page)
        {
            // Only postback links with an empty argument are taken. Of links with the same trimmed
            // text, the first wins.
            return Regex.Matches(page, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">([^<]*)<").Cast<Match>()
                .GroupBy(m => m.Groups[2].Value.Trim()).ToDictionary(g => g.Key, g => g.First().Groups[1].Value);
        }

        /// <summary>Posts the page back as its link with the target given does, with a file when one is given; where it ends.</summary>
        protected string PostBack(string url, string page, string target, out string body, string fileField = null, string fileName = null, byte[] contents = null)
        {
            // Multipart, so a file can go along with the fields.
            var form = new MultipartFormDataContent();
            Dictionary<string, string> fields = Fields(page);
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = string.Empty;
            foreach (var field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            if (fileField != null)
                form.Add(new ByteArrayContent(contents), fileField, fileName);
            HttpResponseMessage response = Send(url, form);
            body = response.Content.ReadAsStringAsync().Result;
            // With no redirect the page stays at the posted address; with one, the redirect is
            // followed by GETs.
            return response.Headers.Location == null ? url : Follow(Relative(response.Headers.Location), out body);
        }

        /// <summary>
        /// Clicks a button of the page's content, with the page's hidden fields and the fields given
        /// (name, value, ...) set as the page's script sets them; where it ends.
        /// </summary>
        protected string Click(string url, string page, string button, out string body, params string[] fields)
        {
            Dictionary<string, string> form = Fields(page);
            // Also takes hidden inputs written name, id, type, with or without a value. A missing
            // value becomes "", since an unmatched group's Value is empty.
            foreach (Match field in Regex.Matches(page, "<input name=\"([^\"]+)\" id=\"[^\"]*\" type=\"hidden\"(?: value=\"([^\"]*)\")?"))
                form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
            form["__EVENTTARGET"] = "ctl00$idContent$" + button;
            form["__EVENTARGUMENT"] = string.Empty;
            for (int i = 0; i < fields.Length; i += 2)
                form["ctl00$idContent$" + fields[i]] = fields[i + 1];
            HttpResponseMessage response = Send(url, new FormUrlEncodedContent(form));
            body = response.Content.ReadAsStringAsync().Result;
            return response.Headers.Location == null ? url : Follow(Relative(response.Headers.Location), out body);
        }

        /// <summary>Fills the login page's form and posts it; the page it redirects to.</summary>
        protected string LogIn(string password, string server = "127.0.0.1", string user = "Administrator")
        {
            string page = Get("login.aspx");
            Dictionary<string, string> fields = Fields(page);
            fields["m_userTextBox"] = user;
            fields["m_pwdTextBox"] = password;
            fields["m_svrTextBox"] = server;
            fields["m_vaultTextBox"] = "Vault";
            fields["loginBtn"] = "Login";
            HttpResponseMessage response = Send("login.aspx", new FormUrlEncodedContent(fields));
            // The login must answer with a redirect; with no Location, Relative throws.
            return Relative(response.Headers.Location);
        }

        /// <summary>A page's text as the browser shows it, its white space made single spaces.</summary>
        protected static string Text(string page)
        {
            // Scripts go first so their code does not count as text. Tags then become spaces so
            // words on either side stay apart.
            string text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<script.*?</script>", " ", RegexOptions.Singleline), "<[^>]+>", " "));
            return Regex.Replace(text.Replace('\u00a0', ' '), "\\s+", " ");
        }

        protected static string Message(string infoPage)
        {
            // Empty when the page has no such span.
            return WebUtility.HtmlDecode(Regex.Match(infoPage, "<span id=\"m_errMsgLable\"[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
        }
    }

    /// <summary>Part 006: sign-in, the frame and the message pages, over HTTP.</summary>
    [Collection("VaultServer")]
    public class WebClientTests : SiteClient
    {
        [Fact]
        public void APasswordLoginReachesTheItemListAndTheFilesWithTheFrame()
        {
            // The very first request of the run, for Login.aspx, must have been served directly.
            Assert.Equal(HttpStatusCode.OK, WebClientSite.FirstAnswer);
            Assert.Equal("default.aspx", LogIn(""));

            string body;
            Assert.Equal("itemslist.aspx", Follow("default.aspx", out body));
            Assert.Matches("class=\"navbutton navactive\"[^>]*>Items</a>", body);
            body = Get("fileslist.aspx");
            Assert.Contains("127.0.0.1 | Vault | Administrator", body);
            Assert.Contains(">Logout</a>", body);
            Assert.Matches("class=\"navbutton navactive\"[^>]*>Files</a>", body);
            Assert.Contains("window.location.href = \"AdvancedSearchForm.aspx?\"", body);
            Assert.Contains("f.action = \"" + m_client.BaseAddress.AbsolutePath + "fileslist.aspx?preview=true\"", body);
            Assert.Contains("File List is empty", body);
            Cookie files = m_cookies.GetCookies(m_client.BaseAddress)["idFilesBtn"];
            // the page's address as it is served: nginx gives the lower-case name its one file
            Assert.EndsWith("FilesList.aspx", WebUtility.UrlDecode(files.Value));

            Assert.DoesNotContain("PrintPreview()", Get("fileslist.aspx?preview=true"));
        }

        [Fact]
        public void AWrongPasswordOrServerShowsWhyOnTheMessagePage()
        {
            string body;
            Follow(LogIn("wrong"), out body);
            Assert.Equal("The user name or password is incorrect.", Message(body));

            Follow(LogIn("", "vault.example.invalid"), out body);
            Assert.Equal("Folder list is empty", Message(body));
        }

        [Fact]
        public void ATicketFromTheServerLogsIn()
        {
            var credentials = new UserPasswordCredentials(WebServiceManager.GetServerIdentities("localhost"), "Vault", "Administrator", "", LicensingAgent.Client);
            using (new WebServiceManager(credentials))
            {
                string location;
                // The ticket is URL-encoded so any reserved characters survive the query. %5C is
                // the backslash shown in the header below.
                Get("Login.aspx?Ticket=" + WebUtility.UrlEncode(credentials.SecurityHeaderInfo.Ticket) + "&UserName=VAULT%5CAdministrator&Server=localhost&Database=Vault&UserID="
                    + credentials.SecurityHeaderInfo.UserId + "&ReadOnly=false", out location);
                Assert.Equal("default.aspx", location);

                string body;
                Assert.Equal("itemslist.aspx", Follow("default.aspx", out body));
                Assert.Contains("localhost | Vault | VAULT\\Administrator", body);
            }
        }

        [Fact]
        public void LoggingOffReturnsToTheLoginPage()
        {
            LogIn("");
            Assert.Contains("m_pwdTextBox", Get("login.aspx?Logoff=true"));

            string body;
            Assert.StartsWith("login.aspx?ReturnUrl=", Follow("default.aspx", out body));
        }

        [Fact]
        public void EachRequestNeedsASessionAndTooLargeOnesGoToTheErrorPage()
        {
            string location;
            Get("fileslist.aspx", out location);
            Assert.StartsWith("login.aspx?ReturnUrl=", location);

            LogIn("");
            // A SecurityContext cookie the site did not issue counts as no session.
            m_cookies.Add(m_client.BaseAddress, new Cookie("SecurityContext", "forged"));
            Get("fileslist.aspx", out location);
            Assert.StartsWith("login.aspx?ReturnUrl=", location);

            // A 52,000,000-byte body is refused with a redirect to FileNotFound.aspx.
            HttpResponseMessage response = Send("login.aspx", new ByteArrayContent(new byte[52 * 1000 * 1000]));
            Assert.Equal("FileNotFound.aspx", Relative(response.Headers.Location));
        }

        [Fact]
        public void TheVaultPickerListsTheServersVaults()
        {
            Assert.Contains("\"Vault\">Vault</option>", Get("KnowledgeBaseListForm.aspx?server=127.0.0.1"));
            Assert.Contains("alert(\"Folder list is empty\")", Get("KnowledgeBaseListForm.aspx?server=vault.example.invalid"));
        }

        [Fact]
        public void MessagePagesShowErrorCodesTextsAndWarnings()
        {
            string page = Get("InfoForm.aspx?msg=300&icon=ICON_NAME_ERROR");
            // A numeric msg is a code the page turns into its text; any other msg is shown as
            // given.
            Assert.Equal("Cannot log in. Authentication failed", Message(page));
            Assert.Contains("src=\"" + m_client.BaseAddress.AbsolutePath + "images/error\"", page);

            page = Get("InfoForm.aspx?msg=Vault%20offline");
            Assert.Equal("Vault offline", Message(page));
            // With no icon given, the info image is used.
            Assert.Contains("src=\"" + m_client.BaseAddress.AbsolutePath + "images/info\"", page);

            string body;
            Assert.Equal("InfoForm.aspx?msg=boom&icon=ICON_NAME_ERROR", Follow("FileNotFound.aspx?error=boom", out body));

            LogIn("");
            Assert.Contains("<div class=\"message\">Out of date</div>", Get("Forms/DwfWarning.aspx?warning=Out%20of%20date"));
        }

        [Fact]
        public void TheBreadCrumbManagerGoesBackOneStepFurtherAndFailsToTheMessagePage()
        {
            LogIn("");
            // gb=-1 goes back two history steps, one more than asked.
            Assert.Contains("history.go(-2);", Get("BreadCrumbMgr.aspx?bc=" + Guid.NewGuid() + "&gb=-1"));

            string body;
            Assert.StartsWith("InfoForm.aspx?msg=", Follow("BreadCrumbMgr.aspx?bc=xyz&gb=-1", out body));
            Assert.StartsWith("Guid should contain 32 digits", Message(body));
        }

        [Fact]
        public void UnhandledErrorsWithQuotesOrSeveralLinesShowTheirOwnTextOnTheMessagePage()
        {
            LogIn("");
            string body;
            Assert.StartsWith("InfoForm.aspx?msg=", Follow("NoSuchPage.aspx", out body));
            Assert.Equal("The file '" + m_client.BaseAddress.AbsolutePath + "NoSuchPage.aspx' does not exist.", Message(body));

            Assert.StartsWith("InfoForm.aspx?msg=", Follow("BreadCrumbMgr.aspx?gb=-1", out body));
            // The message keeps its line break as "\n".
            Assert.Equal("Value cannot be null.\nParameter name: g", Message(body));
        }
    }
}
