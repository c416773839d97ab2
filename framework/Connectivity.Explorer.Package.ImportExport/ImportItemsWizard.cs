using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Autodesk.Connectivity.WebServices;
using Connectivity.Common;
using Connectivity.Explorer.Package.ImportExport.Objects;
using Connectivity.Explorer.Package.ImportExport.Util;
using Connectivity.Proxies.Package;
using Connectivity.Proxies.Utils;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Package.ImportExport.Forms
{
    /// <summary>
    /// The data of the item import wizard, which its pages share: where the items come from (a
    /// file of comma-separated values with a header row, or a job the ERP system sent), which
    /// item property each column gives, the records checked before the import, and what became
    /// of each.
    /// </summary>
    public class ImportItemsWizard
    {
        public enum ImportSource
        {
            File,
            Job
        }

        /// <summary>The item properties a column can give.</summary>
        public static readonly string[] ItemProperties = { "Number", "Title", "Description", "Units", "Category" };

        private List<string[]> m_records = new List<string[]>();

        public SecurityContext SecurityContext { get; set; }
        public Summary WizardSummary { get; set; }
        public ImportSource Source { get; set; }

        /// <summary>The file or job the items come from.</summary>
        public string SourceName { get; private set; }

        /// <summary>The column names of the header.</summary>
        public string[] Columns { get; private set; }

        /// <summary>For each column, the item property it gives; null for none.</summary>
        public string[] Mapping { get; private set; }

        /// <summary>The records as checked by Preview, and once imported, with their items.</summary>
        public List<ItemImportRow> Rows { get; private set; }

        /// <summary>Reads the records of a file; its first line names the columns.</summary>
        public void ReadFile(string path)
        {
            Read(path, System.IO.File.ReadAllText(path));
        }

        /// <summary>The jobs the ERP system sent, waiting in the server's message queue.</summary>
        public ImportJob[] GetJobs()
        {
            return PackageServiceMethods.GetImportJobs(SecurityContext);
        }

        public void ReadJob(ImportJob job)
        {
            Read(job.Name, job.Data);
        }

        private void Read(string sourceName, string text)
        {
            List<string[]> records = GeneralUtil.ParseCsv(text);
            if (records.Count < 2)
                throw new InvalidDataException(GeneralUtil.ResourceUtil.GetString("ImportFileEmpty"));
            SourceName = sourceName;
            Columns = records[0];
            m_records = records.Skip(1).ToList();
            Mapping = Columns.Select(c => ItemProperties.FirstOrDefault(p => string.Equals(p, c, StringComparison.OrdinalIgnoreCase))).ToArray();
            Rows = null;
        }

        /// <summary>Has a column give the item property (null: none).</summary>
        public void Map(int column, string itemProperty)
        {
            Mapping[column] = itemProperty;
        }

        /// <summary>Why the mapping cannot be used; null when it can.</summary>
        public string CheckMapping()
        {
            if (Mapping.All(m => m == null))
                return GeneralUtil.ResourceUtil.GetString("ImportMappingEmpty");
            string twice = ItemProperties.FirstOrDefault(p => Mapping.Count(m => m == p) > 1);
            return twice != null ? string.Format(GeneralUtil.ResourceUtil.GetString("ImportMappingTwice"), twice) : null;
        }

        /// <summary>
        /// Checks each record: it has a value per column, its category is an item category, and its
        /// number is neither another record's nor an item's of the vault.
        /// </summary>
        public void Preview()
        {
            List<EntityCategory> categories = ItemCategories();
            var numbers = new HashSet<string>(ItemServices.Instance.GetTipItemRevisions().Select(r => r.ItemNumber), StringComparer.OrdinalIgnoreCase);
            Rows = new List<ItemImportRow>();
            for (int n = 0; n < m_records.Count; n++)
            {
                string[] record = m_records[n];
                var row = new ItemImportRow(n + 1)
                {
                    Number = Value(record, "Number"),
                    Title = Value(record, "Title"),
                    Description = Value(record, "Description"),
                    Units = Value(record, "Units"),
                    Category = Value(record, "Category")
                };
                if (record.Length != Columns.Length)
                    row.Error = string.Format(GeneralUtil.ResourceUtil.GetString("ImportRowValueCount"), record.Length, Columns.Length);
                else if (!string.IsNullOrEmpty(row.Category) && !categories.Any(c => string.Equals(c.Name, row.Category, StringComparison.OrdinalIgnoreCase)))
                    row.Error = string.Format(GeneralUtil.ResourceUtil.GetString("ImportRowNoCategory"), row.Category);
                else if (!string.IsNullOrEmpty(row.Number) && numbers.Contains(row.Number))
                    row.Error = string.Format(GeneralUtil.ResourceUtil.GetString("ImportRowNumberExists"), row.Number);
                Rows.Add(row);
            }
            foreach (IGrouping<string, ItemImportRow> same in Rows.Where(r => r.Error == null && !string.IsNullOrEmpty(r.Number)).GroupBy(r => r.Number, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                foreach (ItemImportRow row in same)
                    row.Error = string.Format(GeneralUtil.ResourceUtil.GetString("ImportRowNumberTwice"), row.Number);
        }

        /// <summary>
        /// Stores an item for each record that passed the preview, numbered by the record or else
        /// by the server; a record the server refuses keeps its reason and leaves no item behind.
        /// </summary>
        public void Import()
        {
            List<EntityCategory> categories = ItemCategories();
            var imported = new List<ItemRevision>();
            foreach (ItemImportRow row in Rows.Where(r => r.Error == null))
            {
                ItemRevision revision = null;
                try
                {
                    EntityCategory category = categories.FirstOrDefault(c => string.Equals(c.Name, row.Category, StringComparison.OrdinalIgnoreCase));
                    revision = ItemServices.Instance.AddItemRevision(category != null ? category.ID : -1);
                    if (!string.IsNullOrEmpty(row.Number))
                        revision.ItemNumber = row.Number;
                    revision.Title = row.Title ?? string.Empty;
                    revision.Description = row.Description ?? string.Empty;
                    if (!string.IsNullOrEmpty(row.Units))
                        revision.Unit = row.Units;
                    row.Item = ItemServices.Instance.UpdateAndCommitItemRevisions(new List<ItemRevision> { revision })[0];
                    imported.Add(row.Item);
                }
                catch (Exception ex)
                {
                    if (revision != null)
                        ItemServices.Instance.DeleteItemIterations(new List<ItemRevision> { revision });
                    row.Error = ex.Message;
                }
            }
            WizardSummary.FinalItemInfo = imported;
        }

        private string Value(string[] record, string itemProperty)
        {
            int column = Array.IndexOf(Mapping, itemProperty);
            return column >= 0 && column < record.Length ? record[column] : null;
        }

        private static List<EntityCategory> ItemCategories()
        {
            var request = new GetAvailableCategories("ITEM");
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            return request.Result;
        }
    }
}
