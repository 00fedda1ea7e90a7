using PRIRONOR.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// Sends the program's logs and settings to the vendor: packs the chosen content into a zip
	/// and uploads it with the account's SHARE call.
	/// </summary>
	public static class MTSendLogFile
	{
		/// <summary>
		/// Packs and uploads the content. The task faults when the upload fails or is refused, and
		/// is cancelled through the token between steps. The program's sends are all unattended
		/// (quiet, with a dummy status), so no result is shown.
		/// </summary>
		public static Task SendAsyncHTTP(Form owner, IStatusUpdate status, string reqID, string description, string tag, string streamerID, ExportContent content, CancellationToken token, bool quiet)
		{
			return Task.Run(async () =>
			{
				string zipFile = Path.Combine(Path.GetTempPath(), string.Format("PRIRONOR_{0}_{1:yyyyMMdd_HHmmss_fff}.zip", tag ?? "LOGS", DateTime.UtcNow));
				try
				{
					BuildZip(zipFile, content, token);
					token.ThrowIfCancellationRequested();

					AppAccountSettingsClass account = MTSettings.AppAccount;
					if (account == null)
						throw new InvalidOperationException("No account to send the logs with");
					string urlParams = string.Format("type=LOGS&tag={0}&streamerID={1}&reqID={2}&desc={3}", tag?.UrlEncode(), streamerID?.UrlEncode(), reqID?.UrlEncode(), description?.UrlEncode());
					HTTPHandler.MultipartContent zipPart = new HTTPHandler.MultipartContent("file", Path.GetFileName(zipFile), "application/zip", File.ReadAllBytes(zipFile));
					string response = await account.MTServerAPICallAsync("SHARE", urlParams, new[] { zipPart }).ConfigureAwait(false);
					if (response == null || !response.Contains("<ResponseStatus>OK</ResponseStatus>"))
						throw new HttpRequestException("The log upload was refused: " + (response ?? "no response"));

					if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine(string.Format("SEND LOGS: sent {0} ({1})", Path.GetFileName(zipFile), content), LOGTags.INFO);
				}
				finally
				{
					File.Delete(zipFile);
				}
			}, token);
		}

		private static void BuildZip(string zipFile, ExportContent content, CancellationToken token)
		{
			using (ZipArchive zip = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create))
			{
				if (content.HasFlag(ExportContent.Logs) && MTLogging.LogFileName != null)
					AddFile(zip, MTLogging.LogFileName, Path.GetFileName(MTLogging.LogFileName));
				token.ThrowIfCancellationRequested();

				if (content.HasFlag(ExportContent.LogBackup))
				{
					foreach (string file in MTLogging.GetBackupFiles())
						AddFile(zip, file, Path.GetFileName(file));
				}
				token.ThrowIfCancellationRequested();

				if (content.HasFlag(ExportContent.Errors))
				{
					using (StreamWriter writer = new StreamWriter(zip.CreateEntry("errors.txt").Open()))
					{
						foreach (MTErrorObj error in MTError.GetErrors())
							writer.WriteLine(error.ToString());
					}
				}
				token.ThrowIfCancellationRequested();

				if (content.HasFlag(ExportContent.UserSettings) && Directory.Exists(MTSettings.UserRoamingDataPath))
				{
					foreach (string file in Directory.GetFiles(MTSettings.UserRoamingDataPath))
						AddFile(zip, file, "UserSettings/" + Path.GetFileName(file));
				}
				if (content.HasFlag(ExportContent.CurrentLayout) && File.Exists(App.LayoutFileName))
					AddFile(zip, App.LayoutFileName, "Layout/" + Path.GetFileName(App.LayoutFileName));
				if (content.HasFlag(ExportContent.Hotkeys) && File.Exists(Shared.HotkeysSet.UserFileName))
					AddFile(zip, Shared.HotkeysSet.UserFileName, "Hotkeys/" + Path.GetFileName(Shared.HotkeysSet.UserFileName));
				if (content.HasFlag(ExportContent.Portfolios) && File.Exists(PortfolioList.FileName))
					AddFile(zip, PortfolioList.FileName, "Portfolios/" + Path.GetFileName(PortfolioList.FileName));
				if (content.HasFlag(ExportContent.Alerts) && File.Exists(MTAlertManager.FileName))
					AddFile(zip, MTAlertManager.FileName, "Alerts/" + Path.GetFileName(MTAlertManager.FileName));
				// The other kinds (saved layouts, templates, ...) are not kept
				// by the program, so they add nothing.
			}
		}

		/// <summary>
		/// Copies a file into the zip while it may still be written to (the log is); a file that
		/// is gone (a log just rolled over) is left out.
		/// </summary>
		private static void AddFile(ZipArchive zip, string file, string entryName)
		{
			FileStream source;
			try
			{
				source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}
			catch (FileNotFoundException)
			{
				return;
			}
			using (source)
			using (Stream target = zip.CreateEntry(entryName).Open())
				source.CopyTo(target);
		}
	}
}
