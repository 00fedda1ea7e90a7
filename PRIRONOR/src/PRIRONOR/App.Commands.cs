/*
 * Runs text commands that arrive with a request and returns a reply string. The reply is null for
 * a blank or unknown command or after an exception, "OK" or "RESPOND:..." on success, and "ERROR:
 * ..." for refused input. DeleteBrowserCache removes the session's temporary browser cache folder
 * and reports whether that worked.
 */
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.IO;
using System.Text;

namespace PRIRONOR
{
	#region App

	//App -------------------------------------------
	public partial class App : IActionQueue, IMainApp
	{
		/// <summary>
		/// Any exception thrown by a command is logged as a warning with the command and its data,
		/// and then gives the same null reply as an unknown command.
		/// </summary>
		public string APPCommand(string appCommand, string reqID, string appData)
		{
			//appCommand = command sent to app; reqID = ID in Request; appData = any data that gets sent with request
			try
			{
				if (string.IsNullOrWhiteSpace(appCommand))
					return null;

				switch (appCommand)
				{
					// APP COMMANDS

					case "GETHTB":
						// Only the Torreren build keeps the schedule that this command changes.
						if (!TORREREN_SharedData.IsTorrerenApp)
						{
							return "ERROR: command not valid for this app";
						}

						// appData picks the randomization flags for the next schedule; any other
						// value, null included, takes the two-argument call.
						switch (appData)
						{
							case "NORANDOMIZE":
								TORREREN_SharedData.ScheduleNextHTB(true,false,false);
								break;
							case "LOWRANDOMIZE":
								TORREREN_SharedData.ScheduleNextHTB(true,false, true);
								break;
							default:
								TORREREN_SharedData.ScheduleNextHTB(true,true);
								break;
						}
						return "OK";


					case "SENDLOGS":
						// Looks up appData as a LOGSEND_Type by its string value; the pattern
						// check below turns a failed lookup into an error reply.
						var value = EnumUtil.GetStringEnum(typeof(LOGSEND_Type), appData);

						if (value is LOGSEND_Type logSendType)
						{
							// Tags the log send with its origin, for example command SENDLOGS with
							// reqID 7 gives "WS:SENDLOGS~7".
							var source = "WS:" + appCommand + "~" + reqID;
							LOGGING_SendLogs(logSendType, null, source);

							return "OK";
						}
						else
						{
							return ("ERROR: Invalid log send type: " + appData);
						}


					case "APPLOGIN":
						// Only resets nextRelogin to its earliest value; no login is done inside
						// this method.
						nextRelogin = DateTime.MinValue;
						return "OK";


					case "RESTART":
						if (TORREREN_SharedData.IsServerBuild)
						{
							// On a server build the restart is only added as an action; other
							// builds are refused.
							MTSettings.CurrentApp.AddAction(ActionCommand.Restart, "API", null);
							return "RESPOND:RESTART Scheduled";
						}
						else
							return "ERROR: not authorized";


					case "CHECKFORUPDATES":
						DoQuietUpdate(false);
						return "OK";


					case "GETSTATS":
						// The reply begins with "RESPOND:" and a line break, followed by one
						// labelled line per item.
						StringBuilder outLines = new StringBuilder("RESPOND:");
						outLines.AppendLine();

						outLines.AppendLine("SYSTEM INFO: " + MTSettings.GetSystemInfo());
						var upTime = WinAPI.GetUpTime();
						var appUpTime = DateTime.UtcNow.Subtract(MTSettings.APP_StartTime);
						// Called before the APP STATS line below reads GDIObjects, UserObjects and
						// the process counts.
						MTSettings.CurrentApp.GetResourceObjects(false);

						outLines.AppendLine("AppDataPath=" + MTSettings.AppDataPath);
						outLines.AppendLine("UserLocalDataPath=" + MTSettings.UserLocalDataPath);
						outLines.AppendLine("UserRoamingDataPath=" + MTSettings.UserRoamingDataPath);
						outLines.AppendLine("DocumentsPath=" + MTSettings.DocumentsPath);
						// Reads the system's Personal folder directly, so it can be compared with
						// the app's own DocumentsPath above.
						outLines.AppendLine($"Environment.SpecialFolder.MyDocuments={Environment.GetFolderPath(Environment.SpecialFolder.Personal)}");

						outLines.AppendLine($"CURRENT TIME: UTC={DateTime.UtcNow}  LOCAL={DateTime.Now}, Synced={MTUtil.UtcNowSynced}");
						outLines.AppendLine($"LAST APP ACTIVITY: {LastAppActivity}");
						outLines.AppendLine($"SYSTEM UP TIME: {upTime}   {upTime.Days} day(s), {upTime.Hours} hour(s), {upTime.Minutes} minute(s), {upTime.Seconds} second(s)");
						outLines.AppendLine($"APP UP TIME: {appUpTime}   {appUpTime.Days} day(s), {appUpTime.Hours} hour(s), {appUpTime.Minutes} minute(s), {appUpTime.Seconds} second(s)");
						outLines.AppendLine($"APP STATS: GDIObjects={GDIObjects}, UserObjects={UserObjects}, ThreadCount={ProcessThreadCount}, HandleCount={ProcessHandleCount}, AVG={ProcessHandleCountAvg} | CPU Usage: Current={CPUUsage.GetInfoCurrent()} %, Total={CPUUsage.GetInfoTotal()} % ");  
						outLines.AppendLine($"BANDWIDTH LIST\r\n{MTSettings.CurrentApp.LastBandwidth}");

						return outLines.ToString();

					default:
						break;
				}


			}
			catch (Exception ex)
			{
				var additional = "APPCommand - " + appCommand + " | " + appData;
				MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Warning, MTErrorObj.Actions.Reported, null, null, ex, additional);
			}
			return null;
		}


		public bool DeleteBrowserCache()
		{
			try
			{
				// The delete is recursive, and a folder that does not exist counts as success; any
				// failure is logged as Important and gives false.
				if (Directory.Exists(MTSettings.SessionTempBrowserCachePath))
					Directory.Delete(MTSettings.SessionTempBrowserCachePath,true);

				return true;
			}
			catch (Exception ex )
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.Important, MTErrorObj.Actions.Reported, null, null, ex);

				return false;
			}

		}



	} // App
	#endregion App
}
