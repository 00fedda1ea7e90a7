using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The program's own settings store: each section is an XML file named after it in the folder of
	/// the level (PerUserRoaming: MTSettings.UserRoamingDataPath, PerUserRoamingAndLocal:
	/// MTSettings.UserLocalDataPath, None: MTSettings.AppDataPath).
	/// </summary>
	public class SysConfig
	{
		private readonly string _folder;

		public SysConfig(ConfigurationUserLevel level)
		{
			_folder = level == ConfigurationUserLevel.PerUserRoaming ? MTSettings.UserRoamingDataPath
				: level == ConfigurationUserLevel.PerUserRoamingAndLocal ? MTSettings.UserLocalDataPath
				: MTSettings.AppDataPath;
		}

		/// <summary>
		/// The saved section, or an empty one when load is false, nothing is saved or the file cannot be
		/// read. Its Save writes it back to the same file.
		/// </summary>
		public T GetSection<T>(string sectionName, bool load) where T : UserSysSettings, new()
		{
			string path = Path.Combine(_folder, sectionName + ".xml");
			T section = null;
			if (load && File.Exists(path))
			{
				try
				{
					using (FileStream stream = File.OpenRead(path))
						section = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
				}
				catch (System.InvalidOperationException)
				{
					// An unreadable file is a lost cache: start from nothing.
				}
			}
			section = section ?? new T();
			section.FilePath = path;
			return section;
		}
	}
}
