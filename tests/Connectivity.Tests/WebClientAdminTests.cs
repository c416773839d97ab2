using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

using Xunit;

namespace Connectivity.Tests
{
    /// <summary>
    /// Part 006: the administration pages (settings overview, colours and content search, header
    /// graphic, grid columns), over HTTP; the display settings are driven by WebClientFileTests.
    /// </summary>
    [Collection("VaultServer")]
    public class WebClientAdminTests : SiteClient
    {
        private static string Label(string page, string id)
        {
            // Matches the content placeholder's client id; an element that is not found gives an
            // empty string.
            return Regex.Match(page, "id=\"ctl00_idContent_" + id + "\"[^>]*>([^<]*)<").Groups[1].Value;
        }

        /// <summary>The options of a list of the column customization page: (id, display name).</summary>
        private static List<KeyValuePair<string, string>> Options(string page, string list)
        {
            // Singleline lets the options span lines, and the lazy match stops at the list's own
            // closing tag.
            string options = Regex.Match(page, "id=\"ctl00_idContent_" + list + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            // Only options with numeric values are taken.
            return Regex.Matches(options, "<option value=\"(\\d+)\">([^<]*)<").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value)).ToList();
        }

        [Fact]
        public void OnlyAnAdministratorSeesTheSettingsAndTheOthersAreRefused()
        {
            LogIn("");
            string page = Get("Configure.aspx");
            Assert.Matches("class=\"navbutton navactive\"[^>]*>Configure</a>", page);
            Assert.Contains("File Name<br>Revision<br>State<br>Created By<br>", page);
            Assert.Matches("id=\"ctl00_idContent_ShowFileCheckBox\"[^>]* checked=", page);

            VaultServerFixture.AddUser("WebViewer", "pw", false);
            // A user without administrator rights lands on the default page.
            Assert.Equal("default.aspx", LogIn("pw", user: "WebViewer"));
            Assert.DoesNotContain(">Configure</a>", Get("fileslist.aspx"));
            foreach (string url in new[] { "Configure.aspx", "CustomizeView.aspx?CurType=FileList", "DisplaySettingsConfig.aspx", "GraphicUpload.aspx" })
            {
                string body;
                // Every administration page redirects such a user to the info page.
                Assert.StartsWith("InfoForm.aspx", Follow(url, out body));
                Assert.Equal("Only an administrator can do this.", Message(body));
            }
        }

        [Fact]
        public void ChangedColoursShowInTheFrameUntilResetAndContentSearchIsSwitched()
        {
            LogIn("");
            string page;
            // The hidden fields carry the chosen colours: background 336699, text FFEEDD.
            Click("Configure.aspx", Get("Configure.aspx"), "changeColorBtn", out page, "hiddenText", "336699", "textColorHidden", "FFEEDD");
            Assert.Contains(".content { color: #FFEEDD; background-color: #336699; }", Get("fileslist.aspx"));
            Click("Configure.aspx", Get("Configure.aspx"), "defaultColorBtn", out page);
            // Posts from the page the first reset returned, carrying its form state forward.
            Click("Configure.aspx", page, "defaultTextColorBtn", out page);
            Assert.Contains(".content { color: #000000; background-color: #FFFFFF; }", Get("fileslist.aspx"));

            Assert.Equal("No", Label(Get("Configure.aspx"), "contentSearchConfig"));
            Click("Configure.aspx", Get("Configure.aspx"), "changeContentSearchBtn", out page);
            Assert.Equal("Yes", Label(Get("Configure.aspx"), "contentSearchConfig"));
            Click("Configure.aspx", Get("Configure.aspx"), "defaultContentSearchBtn", out page);
            Assert.Equal("No", Label(Get("Configure.aspx"), "contentSearchConfig"));
        }

        [Fact]
        public void AnUploadedImageIsTheHeaderGraphicUntilResetAndOtherFilesAreRefused()
        {
            LogIn("");
            var gif = new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0, 0, 0, 0x3b };
            // The same bytes are sent first as text, which is refused and leaves the banner
            // unchanged, then as an image, which replaces it.
            foreach (string type in new[] { "text/plain", "image/gif" })
            {
                var form = new MultipartFormDataContent();
                // Copies the page's fields, view state included, so the server accepts the
                // postback.
                foreach (var field in Fields(Get("GraphicUpload.aspx")))
                    form.Add(new StringContent(field.Value), field.Key);
                form.Add(new StringContent("ctl00$idContent$doneBtn"), "__EVENTTARGET");
                var file = new ByteArrayContent(gif);
                file.Headers.ContentType = new MediaTypeHeaderValue(type);
                form.Add(file, "ctl00$idContent$m_uploadFileField", "logo.gif");
                HttpResponseMessage response = Send("GraphicUpload.aspx", form);
                if (type == "text/plain")
                    Assert.Contains("alert(\"Please Supply a Graphic Type\")", response.Content.ReadAsStringAsync().Result);
                else
                    Assert.Equal("Configure.aspx", Relative(response.Headers.Location));
                // The banner matches the upload byte for byte only after the accepted image.
                Assert.Equal(type == "image/gif", gif.SequenceEqual(Send("GetImage.ashx?DefaultImg=WebBanner.png").Content.ReadAsByteArrayAsync().Result));
            }

            string page;
            Click("Configure.aspx", Get("Configure.aspx"), "defaultHeaderBtn", out page);
            // After the reset the banner is served as PNG again.
            Assert.Equal("image/png", Send("GetImage.ashx?DefaultImg=WebBanner.png").Content.Headers.ContentType.MediaType);
        }

        [Fact]
        public void CustomizedColumnsAreTheColumnsOfTheGrid()
        {
            LogIn("");
            string page = Get("CustomizeView.aspx?CurType=FileList");
            // The current selection, as comma-joined ids, is restored in the finally block because
            // the server is shared.
            string shown = string.Join(",", Options(page, "m_selFieldsListBox").Select(o => o.Key));
            // Maps display name to id across both lists; ToDictionary throws if two columns share
            // a name.
            Dictionary<string, string> ids = Options(page, "m_allFieldsListBox").Concat(Options(page, "m_selFieldsListBox")).ToDictionary(o => o.Value, o => o.Key);
            try
            {
                string body;
                // The hidden list sets both which columns show and their order.
                Assert.Equal("Configure.aspx", Click("CustomizeView.aspx?CurType=FileList", page, "doneBtn", out body,
                    "m_hiddenSelectedList", ids["File Name"] + "," + ids["Version"] + "," + ids["Comment"]));
                Assert.Equal("File Name<br>Version<br>Comment<br>", Regex.Match(body, "id=\"ctl00_idContent_fileColumnsLabel\">(.*?)</span>").Groups[1].Value);
                Assert.Equal(new[] { "File Name", "Version", "Comment" }, Regex.Matches(Get("fileslist.aspx"), "<th[^>]*><a [^>]*>([^<]*)</a></th>").Cast<Match>().Select(m => m.Groups[1].Value));
            }
            finally
            {
                string body;
                Click("CustomizeView.aspx?CurType=FileList", page, "doneBtn", out body, "m_hiddenSelectedList", shown);
            }

            // the version views offer the versions' historical properties in place of the latest's
            string history = Get("CustomizeView.aspx?CurType=FileHistory");
            Assert.Contains(">State (Historical)</option>", history);
            Assert.DoesNotContain(">State</option>", history);
        }
    }
}
