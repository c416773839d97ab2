/*
 * Tests the web client's item list, item detail, bill of materials, where-used, attachment and
 * search pages over HTTP. Each test instance signs in to the web services, adds a folder named by
 * a random tag and logs in to the site through SiteClient. The tag prefixes every title and file
 * name, so Column and Conditions keep only this test's rows from shared server data and strip the
 * tag before comparing. NewItem and Upload create data through the services, and SiteClient's Get,
 * Click, Follow and Send fetch pages and post forms back. The page HTML is then scraped with
 * regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.WebClient.Framework;
using File = Autodesk.Connectivity.WebServices.File;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Part 006: the item and search pages, over HTTP, on items made through the server stand-in's item service.</summary>
    [Collection("VaultServer")]
    public class WebClientItemTests : SiteClient, IDisposable
    {
        private readonly WebServiceManager m_server;
        private readonly Folder m_folder;

        /// <summary>What the titles of the test's items and the names of its files start with.</summary>
        private readonly string m_tag = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public WebClientItemTests()
        {
            m_server = new WebServiceManager(new UserPasswordCredentials(WebServiceManager.GetServerIdentities("localhost"), "Vault", "Administrator", "", LicensingAgent.Client));
            m_folder = m_server.DocumentService.AddFolder(m_tag, m_server.DocumentService.GetFolderRoot().Id, false);
            LogIn("");
        }

        public void Dispose()
        {
            m_server.Dispose();
        }

        private ItemService Items
        {
            get { return m_server.ItemService; }
        }

        /// <summary>A committed item with the test's tag before its title.</summary>
        private Item NewItem(string title, long state, ItemFileAssoc[] files = null, ItemAssoc[] bom = null, string category = "General", DateTime? start = null)
        {
            // The category is picked by name among the ITEM categories, and Single throws if none
            // matches. The file and BOM calls each return the updated item, which replaces the
            // local one before the title and state are set.
            Item item = Items.AddItemRevision(m_server.CategoryService.GetCategoriesByEntityClassId("ITEM").Single(c => c.CatName == category).CatId);
            if (files != null)
                item = Items.SetItemFileAssociations(item.Id, files);
            if (bom != null)
                item = Items.SetItemBOMAssociations(item.Id, bom);
            item.Title = m_tag + title;
            item.LfCycStateId = state;
            // A null start keeps the effectivity start the server gave the new revision.
            item.EffStart = start ?? item.EffStart;
            return Items.UpdateAndCommitItems(new[] { item })[0];
        }

        /// <summary>A bill of materials: child, quantity, child, quantity, ...</summary>
        private static ItemAssoc[] Bom(params object[] childrenAndQuantities)
        {
            // Arguments are read in pairs: Bom(bolt, 4, nut, 2) gives bolt with quantity 4 and
            // order 1, then nut with quantity 2 and order 2. An odd last argument is dropped by
            // the integer division.
            return Enumerable.Range(0, childrenAndQuantities.Length / 2)
                .Select(n => new ItemAssoc { CldItemId = ((Item)childrenAndQuantities[2 * n]).Id, Quant = Convert.ToDouble(childrenAndQuantities[2 * n + 1]), BOMOrder = n + 1 }).ToArray();
        }

        private File Upload(string name, byte[] contents)
        {
            // The contents are uploaded first, and the returned ticket is passed to
            // AddUploadedFile, which adds the file to the test's folder under its tagged name.
            byte[] ticket = m_server.FilestoreService.UploadFilePart(null, contents);
            return m_server.DocumentService.AddUploadedFile(m_folder.Id, m_tag + name, "", new ByteArray { Bytes = ticket });
        }

        /// <summary>
        /// The cells of the captions given of each row of the page's grid (the first that has
        /// rows) that shows the test's items or files, with a ">" before the row for each level it
        /// is nested and the test's tag left out.
        /// </summary>
        private List<string> Column(string page, params string[] captions)
        {
            // Each lazy match runs from a gridex table to its first closing table tag. The first
            // such table holding a data row is used; with none, the result is empty.
            Match grid = Regex.Matches(page, "class=\"gridex\".*?</table>", RegexOptions.Singleline).Cast<Match>().FirstOrDefault(g => g.Value.Contains("<tr style="));
            if (grid == null)
                return new List<string>();
            // Header texts give each caption's position among the cells; a caption missing from
            // the header gives index -1, and the cell lookup then throws.
            List<string> header = Regex.Matches(Regex.Match(grid.Value, "<tr class=\"gridex_header\">(.*?)</tr>").Groups[1].Value, "<th[^>]*>(.*?)</th>")
                .Cast<Match>().Select(th => Text(th.Groups[1].Value).Trim()).ToList();
            return Regex.Matches(grid.Value, "<tr style=[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Select(row =>
            {
                List<string> cells = Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>().Select(td => Text(td.Groups[1].Value).Trim()).ToList();
                Match indent = Regex.Match(row.Value, "padding-left:(\\d+)px");
                // Nesting is padding-left divided by 16, so 32px gives ">>". Cells are joined with
                // single spaces, so an empty cell shows as a double space, as in "Bolt  1".
                return new string('>', indent.Success ? int.Parse(indent.Groups[1].Value) / 16 : 0) + string.Join(" ", captions.Select(c => cells[header.IndexOf(c)]));
            }).Where(row => row.Contains(m_tag)).Select(row => row.Replace(m_tag, "")).ToList();
        }

        /// <summary>The titles of the test's items in the page's grid, in order.</summary>
        private List<string> Titles(string page)
        {
            // The titles are sorted, so the assertions compare against alphabetical lists whatever
            // order the page uses.
            return Column(page, "Title").OrderBy(t => t).ToList();
        }

        private List<string> Filter(string timeframe, string type, string lifecycle)
        {
            string page;
            // The list page is loaded and then posted back with the Go button and three list
            // values set.
            Click("itemslist.aspx", Get("itemslist.aspx"), "m_itemfilterControl$btnGo", out page, "m_itemfilterControl$timeframeListView", timeframe,
                "m_itemfilterControl$typeListView", type, "m_itemfilterControl$dropDownListFilter", lifecycle);
            return Titles(page);
        }

        [Fact]
        public void TheItemListFiltersByTimeframeTypeAndLifecycle()
        {
            // The detail page test shows state 2 as Released and 0 as Work in Progress; Washer's
            // effectivity starts five days ahead.
            NewItem("Bolt", 2, category: "Part");
            NewItem("Nut", 0);
            NewItem("Washer", 2, start: DateTime.Now.AddDays(5));

            // Expected outcomes: "-2" lists all three items, "2" and "0" list by state, and "-1"
            // also drops Washer because its effectivity has not started. Type Part lists only
            // Bolt, and timeframe "91" lists none of them.
            Assert.Equal(new[] { "Bolt", "Nut", "Washer" }, Filter("7", "All", "-2"));
            Assert.Equal(new[] { "Bolt", "Washer" }, Filter("7", "All", "2"));
            // released and effective: the washer's effectivity starts later
            Assert.Equal(new[] { "Bolt" }, Filter("7", "All", "-1"));
            Assert.Equal(new[] { "Nut" }, Filter("7", "All", "0"));
            Assert.Equal(new[] { "Bolt" }, Filter("7", "Part", "-2"));
            Assert.Empty(Filter("91", "All", "-2"));
        }

        [Fact]
        public void TheDetailPageShowsTheItemsPropertiesAndPicksAmongItsRevisions()
        {
            Item a = NewItem("Bracket", 2);
            // taken back to work in progress, the released item starts its next revision
            Item editing = Items.EditItem(a.RevId);
            editing.LfCycStateId = 0;
            Item b = Items.UpdateAndCommitItems(new[] { editing })[0];

            string page = Get("ItemPreviewPage.aspx?iterationId=" + b.Id);
            foreach (string tab in new[] { "Item Properties", "Item Bill Of Materials (BOM)", "Item Where Used", "Item Attachments" })
                Assert.Contains(">" + tab + "</a>", page);
            // Text strips the markup, so labels and values must appear in exactly this order.
            Assert.Contains("Number: " + b.ItemNum + " Revision: B (Work in Progress) A (Released, Effective) Controlled by Change Order: No Title: " + m_tag + "Bracket State: Work in Progress", Text(page));
            Assert.Contains("<option selected=\"selected\" value=\"" + b.Id + "\">B (Work in Progress)</option>", page);
            Assert.Contains("<option value=\"" + a.Id + "\">A (Released, Effective)</option>", page);
            // The selector's script builds its target from the site's base path; &#39; is the
            // HTML-encoded quote.
            Assert.Contains("OnRevisionChange(this, &#39;" + m_client.BaseAddress.AbsolutePath + "ItemPreviewPage.aspx?iterationid={revid}&#39;", page);
        }

        [Fact]
        public void AVaultShowingReleasedItemsOnlyListsAndShowsThoseAndRefusesTheOthers()
        {
            Item released = NewItem("Plate", 2);
            Item draft = NewItem("Sketch", 0);
            ShowReleasedItemsOnly(true);
            try
            {
                Assert.Equal(new[] { "Plate" }, Titles(Get("itemslist.aspx")));
                Assert.Contains("Title: " + m_tag + "Plate", Text(Get("ItemPreviewPage.aspx?iterationId=" + released.Id)));
                string page;
                // Follow is used for the draft because the page is expected to show a message
                // instead of the item.
                Follow("ItemPreviewPage.aspx?iterationId=" + draft.Id, out page);
                Assert.Equal("There is no released revision.", Message(page));
            }
            finally
            {
                ShowReleasedItemsOnly(false);
            }
        }

        private void ShowReleasedItemsOnly(bool releasedOnly)
        {
            string body;
            // The settings form is posted with its Done button, and Click's result must be
            // Configure.aspx.
            Assert.Equal("Configure.aspx", Click("DisplaySettingsConfig.aspx", Get("DisplaySettingsConfig.aspx"), "doneBtn", out body, "RelChecked", releasedOnly ? "True" : "False"));
        }

        [Fact]
        public void TheBomShowsEveryLevelTheFirstLevelThePartsListAndTheReferenceDesignators()
        {
            Item bolt = NewItem("Bolt", 2), nut = NewItem("Nut", 0);
            // Bracket holds 4 Bolt (order 1) and 2 Nut (order 2); Frame holds 2 Bracket (order 1)
            // and 3 Bolt (order 2).
            Item bracket = NewItem("Bracket", 0, bom: Bom(bolt, 4, nut, 2));
            Item frame = NewItem("Frame", 0, bom: Bom(bracket, 2, bolt, 3));
            // two of the frame's three bolts have reference designators
            Item editing = Items.EditItem(frame.RevId);
            // The bolt link is read from the edit iteration, so the designators are attached to
            // the iteration that is then committed.
            long link = Items.GetItemBOMByItemIdAndDate(editing.Id, DateTime.Now, false).ItemAssocArray.Single(l => l.CldItemId == bolt.Id).Id;
            long tag = m_server.PropertyService.GetPropertyDefinitionsByEntityClassId("REFDES").Single(d => d.SysName == "Tag").Id;
            Items.SetReferenceDesignators(editing.Id, link, new[] { "B1", "B2" }.Select(t => new RefDes { Props = new[] { new PropInst { PropDefId = tag, Val = t } } }).ToArray());
            frame = Items.UpdateAndCommitItems(new[] { editing })[0];

            // the rows of each level are in the descending order of their Detail ID, their place in their parent's BOM
            string bom = "ItemPreviewPage.aspx?iterationId=" + frame.Id + "&cp=1";
            string page = Get(bom);
            Assert.Equal(new[] { "Frame - -", ">Bolt 2 3", ">Bracket 1 2", ">>Nut 2 2", ">>Bolt 1 4" }, Column(page, "Title", "Detail ID", "Quantity"));
            Assert.DoesNotContain("showRefDesignCheckBox", page);
            page = Get(bom + "&vs=FirstLevel&rd=False");
            Assert.Equal(new[] { "Bolt 3", "Bracket 2" }, Column(page, "Title", "Quantity"));
            Assert.Contains("showRefDesignCheckBox", page);
            // Quantities are multiplied down the levels and summed: Nut 2 × 2 = 4, and Bolt 2 × 4
            // + 3 = 11.
            Assert.Equal(new[] { "Nut 4", "Bolt 11" }, Column(Get(bom + "&vs=PartList&rd=False"), "Title", "Quantity"));
            // With designators shown, the frame's 3 bolts split into B1 and B2 with 1 each plus 1
            // untagged bolt, whose empty Tag cell leaves a double space.
            Assert.Equal(new[] { "Bolt  1", "Bolt B1 1", "Bolt B2 1", "Bracket  2" }, Column(Get(bom + "&vs=FirstLevel&rd=True"), "Title", "Tag", "Quantity"));
        }

        [Fact]
        public void WhereUsedClimbsToEveryItemThatUsesTheItem()
        {
            Item bolt = NewItem("Bolt", 2);
            Item bracket = NewItem("Bracket", 0, bom: Bom(bolt, 4));
            NewItem("Frame", 0, bom: Bom(bracket, 2, bolt, 3));
            // Bolt is used through Bracket inside Frame and directly by Frame, so Frame appears at
            // two depths.
            Assert.Equal(new[] { "Bolt", ">Bracket", ">>Frame", ">Frame" }, Column(Get("ItemPreviewPage.aspx?iterationId=" + bolt.Id + "&cp=2"), "Title"));
        }

        [Fact]
        public void TheAttachmentsAreListedAndOneOpensInTheViewer()
        {
            File dwf = Upload("part.dwf", new byte[] { 1, 2, 3, 4 });
            File part = Upload("part.ipt", new byte[10]);
            File sheet = Upload("sheet.pdf", new byte[5]);
            // The DWF is associated with the part file; the viewer at the end returns the DWF's
            // bytes for the part.
            m_server.DocumentService.SetFileAssociations(part.Id, null, new[] { dwf.Id });
            Item bolt = NewItem("Bolt", 2, new[] { new ItemFileAssoc { CldFileId = part.Id, Typ = "Primary" }, new ItemFileAssoc { CldFileId = sheet.Id, Typ = "Attachment" } });
            Item nut = NewItem("Nut", 0, new[] { new ItemFileAssoc { CldFileId = part.Id, Typ = "Primary" } });
            Item washer = NewItem("Washer", 0);

            string page = Get("ItemPreviewPage.aspx?iterationId=" + bolt.Id + "&cp=3");
            Assert.Contains(">" + m_tag + "part.ipt</a>", page);
            Assert.Contains(">" + m_tag + "sheet.pdf</a>", page);
            string location;
            // Expected redirects: Bolt, with two files, goes to its attachments tab; Nut, with
            // only its primary file, goes to the DWF viewer; Washer, with none, gets an alert.
            Get("ViewFileAttachment.aspx?itemIterationId=" + bolt.Id, out location);
            Assert.Equal("ItemPreviewPage.aspx?iterationId=" + bolt.Id + "&cp=3", location);
            Get("ViewFileAttachment.aspx?itemIterationId=" + nut.Id, out location);
            Assert.Equal("Forms/DwfFileView.aspx?fileid=" + part.Id + "&itemid=" + nut.Id, location);
            Assert.Contains("alert(\"The selected file has no attachments\")", Get("ViewFileAttachment.aspx?itemIterationId=" + washer.Id));

            // the item's file is viewed as the DWF attached to it
            string viewer = "Forms/FileViewer.aspx?itemid=" + nut.Id + "&fileid=" + part.Id;
            // The viewer page is loaded and its own form fields are posted back; the response body
            // must be the DWF's four bytes.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Send(viewer, new FormUrlEncodedContent(Fields(Get(viewer)))).Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void TheWatermarkOfAnItemsFileIsTheOneOfTheItemsLifecycleState()
        {
            File part = Upload("part.ipt", new byte[1]), other = Upload("other.ipt", new byte[1]);
            Item bolt = NewItem("Bolt", 2, new[] { new ItemFileAssoc { CldFileId = part.Id, Typ = "Primary" } });
            Item nut = NewItem("Nut", 0, new[] { new ItemFileAssoc { CldFileId = part.Id, Typ = "Primary" } });
            // The watermark is tied to state 2 only, and the tag in its text keeps it apart from
            // other tests' watermarks.
            VaultServerFixture.Edit(data => data.Watermarks.Add(new VaultServer.WatermarkRecord { Id = data.NewId(), StateId = 2, Text = "Released " + m_tag }));

            // A separate client connection is opened for the gateway and logged out at the end of
            // the test.
            Connection connection = Library.ConnectionManager.LogIn("localhost", "Vault", "Administrator", "", AuthenticationFlags.Standard, null).Connection;
            var gateway = new ItemGateway(connection);
            Assert.Equal("Released " + m_tag, gateway.GetDocumentDWFWatermarkByItemIdAndFileId(bolt.Id, part.Id).Text);
            Assert.Null(gateway.GetDocumentDWFWatermarkByItemIdAndFileId(nut.Id, part.Id).Text);
            // Bolt has no association with the other file, so the gateway refuses it with the
            // invalid file iteration code.
            var refused = Assert.Throws<ExplorerException>(() => gateway.GetDocumentDWFWatermarkByItemIdAndFileId(bolt.Id, other.Id));
            Assert.Equal((int)ItemExCode.ITEM_FILEATTACHMENT_INVALIDFILEITERATIONID, refused.Code);
            Library.ConnectionManager.LogOut(connection);
        }

        /// <summary>Picks a property and a condition on the advanced search page, enters the value and clicks the button given; the page it shows.</summary>
        private string Condition(string url, string page, string property, string condition, string value, string button, string selected = "", string field = "m_valueTextBox")
        {
            // The property name is inserted into the pattern unescaped, so names with regex
            // metacharacters would not match. Three postbacks follow: pick the property, then the
            // condition, then enter the value and click the button. Each postback repeats the
            // earlier selections and the selected list entry.
            string id = Regex.Match(page, "<option (?:selected=\"selected\" )?value=\"(\\d+)\">" + property + "</option>").Groups[1].Value;
            Click(url, page, "m_propertyDropDownList", out page, "m_propertyDropDownList", id, "m_conditionsListBox", selected);
            string code = Regex.Match(page, "<option (?:selected=\"selected\" )?value=\"(\\w+)\">" + condition + "</option>").Groups[1].Value;
            Click(url, page, "m_conditionDropDownList", out page, "m_propertyDropDownList", id, "m_conditionDropDownList", code, "m_conditionsListBox", selected);
            Click(url, page, button, out page, "m_propertyDropDownList", id, "m_conditionDropDownList", code, field, value, "m_conditionsListBox", selected);
            return page;
        }

        private List<string> Conditions(string page)
        {
            // The text of each option in the conditions list box, with the tag removed.
            string list = Regex.Match(page, "id=\"ctl00_idContent_m_conditionsListBox\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(list, "<option[^>]*>([^<]*)<").Cast<Match>().Select(m => Text(m.Groups[1].Value).Replace(m_tag, "")).ToList();
        }

        [Fact]
        public void AnAdvancedSearchTakesConditionsAddedReplacedAndRemovedAndFindsItemsOrFiles()
        {
            NewItem("Gear", 0);
            NewItem("Gearbox", 0);
            NewItem("Shaft", 0);
            string url = "AdvancedSearchForm.aspx?searchtype=items";
            // Conditions go through add Gear, add Shaft, replace Shaft with Does Not Contain box,
            // add zzz and remove zzz. That leaves Gear without box, which only Gear matches.
            string page = Condition(url, Get(url), "Title", "Contains", m_tag + "Gear", "m_addButton");
            page = Condition(url, page, "Title", "Contains", "Shaft", "m_addButton");
            page = Condition(url, page, "Title", "Does Not Contain", "box", "m_replaceButton", "Title is Contains:  Shaft");
            page = Condition(url, page, "Title", "Contains", "zzz", "m_addButton");
            Click(url, page, "m_removeButton", out page, "m_conditionsListBox", "Title is Contains:  zzz");
            Assert.Equal(new[] { "Title is Contains: Gear", "Title is Does Not Contain: box" }, Conditions(page));
            Click(url, page, "m_searchButton", out page);
            Assert.Equal(new[] { "Gear" }, Titles(page));

            Upload("gear.ipt", new byte[1]);
            Upload("gearbox.ipt", new byte[2]);
            url = "AdvancedSearchForm.aspx?searchtype=files";
            page = Condition(url, Get(url), "File Name", "Contains", m_tag, "m_addButton");
            // A size condition of at most 1 keeps gear.ipt (1 byte) and drops gearbox.ipt (2
            // bytes); this condition's value goes in numericEditBox.
            Click(url, Condition(url, page, "File Size", "Is Before Or Equal To", "1", "m_addButton", "", "numericEditBox"), "m_searchButton", out page);
            Assert.Equal(new[] { "gear.ipt" }, Column(page, "File Name"));
        }

        [Fact]
        public void TheQuickSearchFindsItemsOrFilesByAnyProperty()
        {
            NewItem("Spring", 0);
            NewItem("Clip", 0);
            Upload("spring.ipt", new byte[3]);
            Assert.Contains("<option value=\"items\" selected>", Get("itemslist.aspx"));
            // The quick search text "spr" after the tag matches Spring but not Clip; the file
            // search is limited to the test's folder.
            Assert.Equal(new[] { "Spring" }, Titles(Get("AdvancedSearchForm.aspx?SearchText=" + m_tag + "spr&searchtype=items&folderid=")));
            string page = Get("AdvancedSearchForm.aspx?SearchText=" + m_tag + "spr&searchtype=files&folderid=" + m_folder.Id);
            Assert.Equal(new[] { "spring.ipt" }, Column(page, "File Name"));
        }

        [Fact]
        public void ThePrintPreviewPostsTheConditionsAsXmlAndShowsTheSameResults()
        {
            NewItem("Lever", 0);
            NewItem("Pin", 0);
            string url = "AdvancedSearchForm.aspx?searchtype=items", page;
            Click(url, Condition(url, Get(url), "Title", "Contains", m_tag + "Lev", "m_addButton"), "m_searchButton", out page);
            Assert.Equal(new[] { "Lever" }, Titles(page));

            // The results page passes the conditions to a script call as an escaped string, and
            // Regex.Unescape turns it back into XML.
            string xml = Regex.Unescape(Regex.Match(page, "AddField\\(f, \"SearchConditions\", \"([^\"]*)\"").Groups[1].Value);
            Assert.Matches("^<conditions><cond><prop>\\d+</prop><type>\\w+</type><value>" + m_tag + "Lev</value></cond></conditions>$", xml);
            // Posting the same XML to the preview address must give the same results without the
            // PrintPreview call.
            string preview = Send(url + "&preview=true", new FormUrlEncodedContent(new Dictionary<string, string> { { "SearchConditions", xml } })).Content.ReadAsStringAsync().Result;
            Assert.Equal(new[] { "Lever" }, Titles(preview));
            Assert.DoesNotContain("PrintPreview()", preview);
        }
    }
}
