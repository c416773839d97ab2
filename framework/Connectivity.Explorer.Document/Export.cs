using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Connectivity.Explorer.Document
{
    /// <summary>A view whose rows can be exported: the columns it shows and each row's texts.</summary>
    public interface IExportable
    {
        /// <summary>A table with a column per column shown (its caption the column's name) and a row per row shown, as text.</summary>
        DataTable GetExportTable();
    }

    /// <summary>
    /// Writes what a view shows to a file: comma-separated values, or an Excel workbook through
    /// Excel itself. A failed export throws, and its message and title stay readable until the
    /// next export.
    /// </summary>
    public static class ExportMgr
    {
        private const string ExcelProgId = "Excel.Application";
        private const string Title = "Export";

        private static string s_exceptionMessage;
        private static string s_exceptionTitle;

        /// <summary>The message of the last export that failed; null if the last one did not.</summary>
        public static string GetExceptionMessage()
        {
            return s_exceptionMessage;
        }

        public static string GetExceptionTitle()
        {
            return s_exceptionTitle;
        }

        /// <summary>Writes the rows as comma-separated values (UTF-8), the captions first; a value with a comma, quote or line break is quoted.</summary>
        public static void ExportToCSV(string fileName, IExportable exportable)
        {
            Run(fileName, () =>
            {
                DataTable table = exportable.GetExportTable();
                var text = new StringBuilder();
                text.AppendLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
                foreach (DataRow row in table.Rows)
                    text.AppendLine(string.Join(",", row.ItemArray.Select(v => Quote(Convert.ToString(v)))));
                File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(true));
            });
        }

        /// <summary>Writes the rows into a new workbook of Excel, which must be installed, and saves it.</summary>
        public static void ExportToExcel(string fileName, IExportable exportable)
        {
            Run(fileName, () =>
            {
                Type excelType = Type.GetTypeFromProgID(ExcelProgId);
                if (excelType == null)
                    throw new InvalidOperationException("Microsoft Excel is not installed on this computer, so the list cannot be written as a workbook.");
                DataTable table = exportable.GetExportTable();
                object excel = Activator.CreateInstance(excelType);
                try
                {
                    object workbooks = Get(excel, "Workbooks");
                    object workbook = Call(workbooks, "Add");
                    object sheet = Get(workbook, "ActiveSheet");
                    object cells = Get(sheet, "Cells");
                    for (int column = 0; column < table.Columns.Count; column++)
                        Set(Get(cells, "Item", 1, column + 1), "Value2", table.Columns[column].ColumnName);
                    for (int row = 0; row < table.Rows.Count; row++)
                        for (int column = 0; column < table.Columns.Count; column++)
                            Set(Get(cells, "Item", row + 2, column + 1), "Value2", Convert.ToString(table.Rows[row][column]));
                    Call(workbook, "SaveAs", Path.GetFullPath(fileName));
                    Call(workbook, "Close", false);
                }
                finally
                {
                    Call(excel, "Quit");
                }
            });
        }

        private static void Run(string fileName, Action export)
        {
            s_exceptionMessage = null;
            s_exceptionTitle = null;
            try
            {
                export();
            }
            catch (Exception ex)
            {
                s_exceptionMessage = "The list could not be exported to " + fileName + ": " + ex.Message;
                s_exceptionTitle = Title;
                throw;
            }
        }

        private static string Quote(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static object Get(object target, string property, params object[] args)
        {
            return target.GetType().InvokeMember(property, BindingFlags.GetProperty, null, target, args);
        }

        private static void Set(object target, string property, object value)
        {
            target.GetType().InvokeMember(property, BindingFlags.SetProperty, null, target, new[] { value });
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().InvokeMember(method, BindingFlags.InvokeMethod, null, target, args);
        }
    }
}
