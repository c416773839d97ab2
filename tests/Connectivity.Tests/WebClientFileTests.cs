using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using File = Autodesk.Connectivity.WebServices.File;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Part 006: the file pages, over HTTP, on files uploaded through the site.</summary>
    [Collection("VaultServer")]
    public class WebClientFileTests : SiteClient, IDisposable
    {
        /// <summary>
        /// Each test instance makes its own folder, so the files of one test never show in
        /// another's list.
        /// </summary>
        private readonly WebServiceManager m_server;
        private readonly Folder m_folder;

        public WebClientFileTests()
        {
            m_server = new WebServiceManager(new UserPasswordCredentials(WebServiceManager.GetServerIdentities("localhost"), "Vault", "Administrator", "", LicensingAgent.Client));
            // The folder's name takes a fresh Guid in "N" form: 32 hex digits with no dashes.
            m_folder = m_server.DocumentService.AddFolder("Test" + Guid.NewGuid().ToString("N"), m_server.DocumentService.GetFolderRoot().Id, false);
            LogIn("");
        }

        public void Dispose()
        {
            m_server.Dispose();
            VaultServerFixture.RemoveFiles();
        }

        /// <summary>Adds a file to the test's folder through the list's Add File; the address of its detail page.</summary>
        private string AddFile(string name, byte[] contents)
        {
            string body;
            // The list may redirect first; Follow ends on the page that is actually served, and
            // later posts go to that address.
            string list = Follow("fileslist.aspx?FolderId=" + m_folder.Id, out body);
            list = PostBack(list, body, Actions(body)["Add File"], out body);
            // The upload rides on the same post as the check-in button. The page that comes back
            // must list the new file.
            PostBack(list, body, "ctl00$idContent$checkInLinkButton", out body, "ctl00$idContent$fileUpload", name, contents);
            // Regex.Escape writes a space as "\ ", and the list shows spaces as &nbsp;. So "block
            // part.ipt" becomes "block&nbsp;part\.ipt". The link must point into this test's
            // folder.
            Match link = Regex.Match(body, "href=\"(FilePreviewPage\\.aspx\\?folderid=" + m_folder.Id + "&amp;iterationId=\\d+[^\"]*)\">" + Regex.Escape(name).Replace("\\ ", "&nbsp;") + "<");
            Assert.True(link.Success, name + " is not listed");
            // The href has &amp; between its parameters; decoded, it can be requested.
            return WebUtility.HtmlDecode(link.Groups[1].Value);
        }

        /// <summary>
        /// Looks at latest versions only. Single throws when no file, or more than one file, has
        /// the name.
        /// </summary>
        private File Stored(string name)
        {
            return m_server.DocumentService.GetLatestFilesByFolderId(m_folder.Id, true).Single(f => f.Name == name);
        }

        /// <summary>The answer to a post of the page's form, unfollowed.</summary>
        private HttpResponseMessage Post(string url, string page, string target)
        {
            var fields = Fields(page);
            fields["__EVENTTARGET"] = target;
            fields["__EVENTARGUMENT"] = string.Empty;
            return Send(url, new FormUrlEncodedContent(fields));
        }

        [Fact]
        public void AFileAddedToAFolderIsListedThereAndShownOnItsDetailPage()
        {
            // Made through the service, not the site: the list must show folders it did not make
            // itself.
            m_server.DocumentService.AddFolder("Inner", m_folder.Id, false);
            string body;
            Follow("fileslist.aspx?FolderId=" + m_folder.Id, out body);
            Assert.Contains(">Inner</a>", body);
            Assert.Contains("Vault($) > " + m_folder.Name, Text(body));

            // The stored size is checked against the 1234 bytes sent, not just the file's
            // presence.
            string detail = AddFile("part.ipt", new byte[1234]);
            Assert.Equal(1234, Stored("part.ipt").FileSize);

            string page = Get(detail);
            foreach (string tab in new[] { "File Properties", "Uses", "File Version History", "Where Used", "File Attachments" })
                Assert.Contains(">" + tab + "</a>", page);
            string text = Text(page);
            Assert.Matches("File Name: part\\.ipt [^:]*Check Out Category Name: Base", text);
            Assert.Contains("Revision: A State: Work in Progress Created By: Administrator", text);
        }

        [Fact]
        public void CheckingOutInAndUndoingChangeTheStoreAndADownloadReturnsTheContents()
        {
            var first = new byte[3000];
            // Seeds 1 and 2 give two different, repeatable contents, so the download can only
            // match the first version.
            new Random(1).NextBytes(first);
            string detail = AddFile("block part.ipt", first);
            string page = Get(detail);
            detail = PostBack(detail, page, Actions(page)["Check Out"], out page);
            Assert.True(Stored("block part.ipt").CheckedOut);
            // While checked out, the page offers all three of these links.
            Assert.Equal(new[] { "Check In", "Undo Check Out", "Download" }, Actions(page).Keys.Intersect(new[] { "Check In", "Undo Check Out", "Download" }));
            HttpResponseMessage download = Post(detail, page, Actions(page)["Download"]);
            Assert.Equal(first, download.Content.ReadAsByteArrayAsync().Result);
            // The header value keeps the quotes the site writes around the name.
            Assert.Equal("\"block part.ipt\"", download.Content.Headers.ContentDisposition.FileName);

            var second = new byte[3500];
            new Random(2).NextBytes(second);
            // The check-in needs the page's file input. Its name is read from the page rather than
            // assumed.
            string fileField = Regex.Match(page, "<input name=\"([^\"]+)\" type=\"file\"").Groups[1].Value;
            detail = PostBack(detail, page, Actions(page)["Check In"], out page, fileField, "block part.ipt", second);
            File checkedIn = Stored("block part.ipt");
            Assert.Equal(2, checkedIn.VerNum);
            Assert.Equal(3500, checkedIn.FileSize);
            Assert.False(checkedIn.CheckedOut);
            // After check-in the detail address points at the new version's iteration.
            Assert.Contains("iterationId=" + checkedIn.Id, detail);

            detail = PostBack(detail, page, Actions(page)["Check Out"], out page);
            // Undoing a checkout throws away only the checkout: the version stays 2.
            PostBack(detail, page, Actions(page)["Undo Check Out"], out page);
            Assert.False(Stored("block part.ipt").CheckedOut);
            Assert.Equal(2, Stored("block part.ipt").VerNum);
            Assert.Contains("Check Out", Actions(page).Keys);
        }

        [Fact]
        public void TheTabsShowUsesWhereUsedHistoryAndAttachmentsAndTheViewerSendsTheDwf()
        {
            var dwf = new byte[] { 1, 2, 3, 4 };
            AddFile("part.dwf", dwf);
            string part = AddFile("part.ipt", new byte[10]);
            string assembly = AddFile("assembly.iam", new byte[20]);
            long partId = Stored("part.ipt").Id;
            // The assembly uses the part, and the DWF is attached to the part. The tabs below show
            // those two links from each side.
            m_server.DocumentService.SetFileAssociations(Stored("assembly.iam").Id, new[] { partId }, null);
            m_server.DocumentService.SetFileAssociations(partId, null, new[] { Stored("part.dwf").Id });

            // cp picks the tab: 1 Uses, 2 history, 3 Where Used, 4 attachments.
            Assert.Matches("File Uses .* assembly\\.iam .* part\\.ipt ", Text(Get(assembly + "&cp=1")));
            Assert.Matches("File Where Used .* part\\.ipt .* assembly\\.iam ", Text(Get(part + "&cp=3")));
            Assert.Contains(">part.dwf</a>", Get(part + "&cp=4"));
            Assert.Contains(" part.ipt 1 A ", Text(Get(part + "&cp=2&showall=true")));

            // the part is newer than its DWF: its view can be made anew by a job
            string general = Get(part);
            Assert.Contains("Refresh", Actions(general).Keys);
            string prompt = Get("Forms/Prompt.aspx?fileid=" + partId);
            var login = Fields(prompt);
            login["m_userTextBox"] = "Administrator";
            login["loginBtn"] = "Login";
            login["m_passwordInput"] = "not the password";
            // A refused sign-in redirects; the message is on the page it points to.
            Uri refused = Send("Forms/Prompt.aspx?fileid=" + partId, new FormUrlEncodedContent(login)).Headers.Location;
            Assert.Contains("The user name or password is incorrect.", Text(Get(Relative(refused))));
            login["m_passwordInput"] = string.Empty;
            Send("Forms/Prompt.aspx?fileid=" + partId, new FormUrlEncodedContent(login));
            // The job the right password queues is the newest one in the store.
            VaultServer.JobRecord job = VaultServerFixture.Read().Jobs.Last();
            Assert.Equal("Update the view of part.ipt", job.Description);
            Assert.Equal(partId.ToString(), job.Params.Single(p => p.Name == "FileVersionId").Value);

            Assert.Contains("src=\"FileViewer.aspx?fileid=" + partId + "\"", Get("Forms/DwfFileView.aspx?fileid=" + partId));
            string viewer = Get("Forms/FileViewer.aspx?fileid=" + partId);
            // The viewer page's form, posted back with its hidden fields, answers the DWF's bytes.
            Assert.Equal(dwf, Send("Forms/FileViewer.aspx?fileid=" + partId, new FormUrlEncodedContent(Fields(viewer))).Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void AnOlderVersionsPageAndViewerGiveThatVersion()
        {
            string older = AddFile("older.ipt", new byte[] { 1 });
            File first = Stored("older.ipt");
            m_server.DocumentService.CheckoutFile(m_folder.Id, first.Id, "pc", "older.ipt", "");
            // Version 2 holds {2, 2} and alone is released. The first version's page and viewer
            // must still show version 1's state and byte.
            m_server.DocumentService.CheckinUploadedFile(first.MasterId, "second", false, null, new ByteArray { Bytes = m_server.FilestoreService.UploadFilePart(null, new byte[] { 2, 2 }) });
            m_server.DocumentService.UpdateFileLifeCycleState(first.MasterId, "Released", "second only");

            Assert.Contains("State: Work in Progress", Text(Get(older)));
            string viewer = Get("Forms/FileViewer.aspx?fileid=" + first.Id);
            Assert.Equal(new byte[] { 1 }, Send("Forms/FileViewer.aspx?fileid=" + first.Id, new FormUrlEncodedContent(Fields(viewer))).Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void RefreshOpensThePromptPageInTheSitesDirectory()
        {
            AddFile("gear.dwf", new byte[] { 1 });
            string gear = AddFile("gear.ipt", new byte[2]);
            m_server.DocumentService.SetFileAssociations(Stored("gear.ipt").Id, null, new[] { Stored("gear.dwf").Id });

            string page = Get(gear);
            PostBack(gear, page, Actions(page)["Refresh"], out page);
            string prompt = Regex.Match(page, "window\\.open\\(\"([^\"]+)\"").Groups[1].Value;
            // The prompt address from window.open is resolved against the site's address. It must
            // land inside /WebClient/, not at the host's root.
            Assert.Contains("id=\"m_passwordInput\"", Get(new Uri(m_client.BaseAddress, prompt).AbsoluteUri));
        }

        [Fact]
        public void AVaultShowingReleasedFilesOnlyListsThoseAndRefusesTheOthersDetails()
        {
            AddFile("released.ipt", new byte[5]);
            string draft = AddFile("draft.ipt", new byte[6]);
            m_server.DocumentService.UpdateFileLifeCycleState(Stored("released.ipt").MasterId, "Released", "ready");
            ShowReleasedFilesOnly(true);
            // The setting is shared by every test, so it is turned off again even when an
            // assertion fails.
            try
            {
                Assert.Matches("id=\"ctl00_idContent_showReleaseFileCheckBox\"[^>]* checked=", Get("Configure.aspx"));
                string body;
                Follow("fileslist.aspx?FolderId=" + m_folder.Id, out body);
                Assert.Contains(">released.ipt<", body);
                Assert.DoesNotContain(">draft.ipt<", body);
                Follow(draft, out body);
                // A draft's detail page is refused by address too, not just hidden from the list.
                Assert.Equal("Only released files may be shown.", Message(body));
            }
            finally
            {
                ShowReleasedFilesOnly(false);
            }
        }

        [Fact]
        public void AHeaderClickSortsTheAttachmentsByTheColumnAndASecondClickReversesThem()
        {
            AddFile("b.ipt", new byte[1]);
            AddFile("a.ipt", new byte[1]);
            string attachments = AddFile("box.iam", new byte[1]) + "&cp=4";
            // Attached b before a, so an ascending order can only come from the sort.
            m_server.DocumentService.SetFileAssociations(Stored("box.iam").Id, null, new[] { Stored("b.ipt").Id, Stored("a.ipt").Id });
            string page = Get(attachments);
            // The header link's postback carries a "sort:" argument. Actions() skips it, since it
            // only takes links with an empty argument.
            Match header = Regex.Match(page, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;(sort:[^&]*)&#39;\\)\">File Name<");
            var orders = new string[2];
            for (int click = 0; click < 2; click++)
            {
                var fields = Fields(page);
                fields["__EVENTTARGET"] = header.Groups[1].Value;
                fields["__EVENTARGUMENT"] = header.Groups[2].Value;
                page = Send(attachments, new FormUrlEncodedContent(fields)).Content.ReadAsStringAsync().Result;
                // \w matches one character, so only the one-letter names a.ipt and b.ipt are
                // collected.
                orders[click] = string.Join(" ", Regex.Matches(page, ">(\\w\\.ipt)</a>").Cast<Match>().Select(m => m.Groups[1].Value));
            }
            Assert.Equal(new[] { "a.ipt b.ipt", "b.ipt a.ipt" }, orders);
        }

        /// <summary>Shows the vault's released files only, or all, as an administrator sets it on the display settings page.</summary>
        private void ShowReleasedFilesOnly(bool releasedOnly)
        {
            string body;
            // The done button must redirect to Configure.aspx, or the setting is taken as not
            // saved.
            Assert.Equal("Configure.aspx", Click("DisplaySettingsConfig.aspx", Get("DisplaySettingsConfig.aspx"), "doneBtn", out body, "RelFileChecked", releasedOnly ? "True" : "False"));
        }
    }
}
