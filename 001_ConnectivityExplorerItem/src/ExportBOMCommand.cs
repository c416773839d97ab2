/*
 * Lets the user choose a file and export a bill of materials to Excel or CSV through ExportMgr.
 * The Excel filter is offered only on Windows NT platforms where the Excel COM ProgID resolves;
 * otherwise only CSV is listed. The dialog's 1-based FilterIndex is shifted so that 1 always means
 * Excel and 2 always means CSV. Any failure shows ExportMgr's exception message and title.
 */
using System;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Document;

namespace Connectivity.Explorer.Item
{

	public class ExportBOMCommand : ExplorerCommand
	{
		private const string m_strExcelAppName = "Excel.Application";
		private const string m_strExcelFilter = "Microsoft Excel (*.xls)|*.xls";
		private const string m_strCSVFilter = "Comma Separated Values (*.csv)|*.csv";
		private const string m_strFilterDelimiter = "|";

		public ExportBOMCommand() : base() { }

		/// <summary>
		/// Executes a specific command
		/// </summary>
		/// <param name="exportable">The data to export</param>
		public void Execute(IExportable exportable)
		{
			try
			{
				bool bExcelFound = false;

				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Title = Resource.IDS_EXPORT_DIALOG_TITLE;
				// The dialog does not ask before an existing file is chosen.
				saveFileDialog.OverwritePrompt = false;

				// GetTypeFromProgID returns null when the ProgID is not registered; non-NT
				// platforms skip the lookup.
				Type excelAppType = Environment.OSVersion.Platform == PlatformID.Win32NT ? Type.GetTypeFromProgID(m_strExcelAppName) : null;
				if (excelAppType == null)
				{
					saveFileDialog.Filter = m_strCSVFilter;
				}
				else
				{
					bExcelFound = true;
					saveFileDialog.Filter = Resource.IDS_EXCEL_FILTER + m_strFilterDelimiter + Resource.IDS_CSV_FILTER;
				}

				if (saveFileDialog.ShowDialog() != DialogResult.OK)
					return;

				int nFilterIndex = saveFileDialog.FilterIndex;
				// Example: with only CSV listed, choosing it gives FilterIndex 1, which becomes 2
				// and reaches ExportToCSV.
				if (false == bExcelFound)
					nFilterIndex++;

				switch (nFilterIndex)
				{
					case 1:
						ExportMgr.ExportToExcel(saveFileDialog.FileName, exportable);
						break;
					case 2:
						ExportMgr.ExportToCSV(saveFileDialog.FileName, exportable);
						break;
				}
			}
			catch (System.Exception)
			{
				CommonMessageBox.Show(ExportMgr.GetExceptionMessage(), ExportMgr.GetExceptionTitle());
			}
		}
	}
}
