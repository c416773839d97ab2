/*
 * Sends a file to the browser as a download response. From the FileId query value it picks the
 * file's associated DWF version, or the file's own version when there is none. When an ItemId is
 * also present and the extension is a visualization type, it downloads the file part by part into
 * a temporary folder and watermarks it with parameters for that item and file. It then streams the
 * watermarked copy and deletes both temporary files. In every other case, or when watermarking
 * fails, the chosen version is sent without changes.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;

using Connectivity.Services.Document;
using Connectivity.Shared.Logging;
using Connectivity.WebClient.Framework;
namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Summary description for FileViewsControl.
	/// </summary>
	public class FileViewsControl : BaseUserControl
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A missing FileId passes null to long.Parse, which throws ArgumentNullException.
				// The general handler below deals with it.
				long selectedFileId = long.Parse(Request.QueryString["FileId"]);
				string parentItemIdStr = Request.QueryString["ItemId"];//If it has this parameter, it's from a Change Order Page.
				long parentItemId = 0;
				if(parentItemIdStr != null)
					parentItemId = long.Parse(parentItemIdStr);
				
				Connectivity.Services.Document.File file = BasePage.FileGateway.GetFileByVersionId(selectedFileId);
				FileVersion fileVer = null;
				// A version without an associated DWF falls back to the file's own version.
				fileVer = FileUtil.GetAssociatedDWFFileVersion(BasePage.FileGateway, file.FileVersion);
				if(fileVer == null)
					fileVer = file.FileVersion;

				bool hasWatermarked = false;
				// Both conditions are required: the request came with an ItemId, and the chosen
				// version's name has a visualization extension.
				if (parentItemIdStr != null && Connectivity.Common.Utilities.CheckForVisualizationFileExtension(fileVer.Name))
				{
					string strVaultDWFPath = GenericUtil.GetTemporaryDwfPath();
					if(!Directory.Exists(strVaultDWFPath))
					{
						Directory.CreateDirectory(strVaultDWFPath);
					}

					long versionID = fileVer.VersionId;
					
					// The version id is put in front of the name so different versions with the
					// same name get different temporary files. For example, version 42 of
					// "part.dwf" becomes "42part.dwf".
					string strTempFileName = versionID.ToString() +  fileVer.Name ;
					
					string strTempViewFilePath =  Path.Combine(strVaultDWFPath, strTempFileName);
					using(FileStream inFileStream = new FileStream(strTempViewFilePath, FileMode.OpenOrCreate))
					{
                        // One ticket is requested for the single version id, so element 0 is the
                        // ticket for that version.
                        Autodesk.Connectivity.WebServices.ByteArray ticket = BasePage.VDFConnection.WebServiceManager.DocumentService.GetDownloadTicketsByFileIds( new long[]{fileVer.VersionId})[0];
                        bool repeatReading = true;
                        bool gcCollected = false;
						// Normally runs once. The first OutOfMemoryException forces a garbage
						// collection and retries the read. A second one is rethrown.
						while (repeatReading)
						{
							repeatReading = false;
							try
							{
								//Read the file into the byte array.
								long partSize = BasePage.VDFConnection.PartSizeInBytes;
								long totalReadCount = 0;
								int readCount = 0;
						
								while (true)
								{
									// The requested range is inclusive at both ends. With a
									// partSize of 1000, the first call asks for bytes 0..999 and
									// the next for 1000..1999.
									byte[] bytes= ((Autodesk.Connectivity.WebServices.FilestoreSvc._FilestoreService)this.BasePage.VDFConnection.WebServiceManager.FilestoreService).DownloadFilePart(ticket.Bytes,totalReadCount, totalReadCount+partSize-1, true);
						
									//Write it to the temporary file.
									inFileStream.Write(bytes, 0, bytes.Length);  
						
									readCount++; 
									// Reading stops only when a part comes back shorter than
									// partSize. A file whose length is an exact multiple of
									// partSize therefore takes one extra request.
									if(bytes.Length < partSize)
										break;
									totalReadCount += bytes.Length; 
								} 
							}
							catch(OutOfMemoryException)
							{
								if(!gcCollected)
								{
									System.GC.Collect();
									gcCollected = true;
									repeatReading = true;
								}
								else
									throw;
							}
						}
                    }

					// If the lookup fails, the default parameters stay in place. The error is
					// logged and processing continues.
					WatermarkUtil.WMParameters newParameter = new WatermarkUtil.WMParameters();
					try
					{
						newParameter = BasePage.ItemGateway.GetDocumentDWFWatermarkByItemIdAndFileId(parentItemId,selectedFileId);
					}
					catch(Exception ex)
					{
						Logger.LogError(ex, "Fail to get watermarking parameters.");
					}

					// A failure here is logged too, and the default input file is passed on to
					// WatermarkUtil.WatermarkDWFFile.
					WatermarkUtil.DWFInputFile strInFile = new WatermarkUtil.DWFInputFile();
					try
					{   
						strInFile = new WatermarkUtil.DWFInputFile(strTempViewFilePath, newParameter);
					}
					catch(Exception ex)
					{
						Logger.LogError(ex, "Fail to generate DWFInputFile by watermarking parameters.");
					}

					// The output goes to the same temporary folder with a "WM_" prefix. Only on
					// success is it streamed, deleted and marked as watermarked. Otherwise the
					// plain download below still runs.
					if (WatermarkUtil.WatermarkDWFFile(strInFile, strVaultDWFPath + "\\WM_" + strTempFileName))
					{
						string strWMFilePath = strVaultDWFPath + "\\WM_" +  strTempFileName;
						string strWMFileName = "WM_" +  strTempFileName;
						using (FileStream wmFileStream = System.IO.File.OpenRead(strWMFilePath))
						{
							DownloadFileAsResponse(strWMFileName, wmFileStream);
						}
						System.IO.File.Delete(strWMFilePath);
						hasWatermarked = true;
					}
					// Reached whether or not watermarking succeeded, so the downloaded temporary
					// copy is removed in both cases.
					System.IO.File.Delete(strTempViewFilePath);
				}

				if (!hasWatermarked)
				{
					DownloadFileAsResponse(fileVer.Name, fileVer, false);
				}
			}	
			catch(System.Threading.ThreadAbortException)//Download File cause the Response End which will throw Thread abort exception,So should use a catch code block.
			{
			}
			catch(Exception ex)
			{
				// Shows the error without a back link, then writes a script that tries to close
				// the window and closes the response.
				ExplorerMessageBox.ShowWithoutBack(ex);
				Response.Write("<script>try { window.close(); } catch(e){}</script>");
				Response.Close();
			}
		}		

		/// <summary>
		/// InitializeComponent is empty, so this effectively only calls the base OnInit.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#region Hide ASP.NET properties
		/// <summary>
		/// Typed accessors that cast the context's profile and application instance, hiding the
		/// inherited members of the same names.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get  {return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get  {return (ASP.global_asax)Context.ApplicationInstance; }
		}
		#endregion
	}
}
