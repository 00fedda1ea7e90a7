using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using PRIRONOR.Util;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The "UserSystemSettings" section: the last login and each user's cached login data, read and
	/// written through SysConfig. The saved password is kept encrypted with the machine's ID.
	/// </summary>
	public class UserSysSettings
	{
		private static readonly ICrypto MachineCrypt = new CryptoAES(MTSettings.MachineID, null);

		/// <summary>
		/// The file SysConfig read this section from, and Save writes it to.
		/// </summary>
		internal string FilePath;

		/// <summary>
		/// Each user's cached login data by username (case-insensitive), created on first access.
		/// </summary>
		public UserList Users { get; set; } = new UserList();
		public string SavedUsername { get; set; }
		[XmlIgnore]
		public string SavedPassword { get; set; }
		/// <summary>
		/// SavedPassword as stored; a password saved on another machine reads as none.
		/// </summary>
		public string SavedPasswordCrypt
		{
			get { return MachineCrypt.EncryptStr2Str(SavedPassword); }
			set
			{
				try
				{
					SavedPassword = MachineCrypt.DecryptStr2Str(value);
				}
				catch (CryptographicException)
				{
					SavedPassword = null;
				}
			}
		}
		public string SavedAPIClientID { get; set; }
		public string SavedAPIClientSecret { get; set; }
		public DateTime TRADE_LimitToCloseExpireTime { get; set; }

		/// <summary>
		/// Writes the section back to its file.
		/// </summary>
		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			using (FileStream stream = File.Create(FilePath))
				new XmlSerializer(GetType()).Serialize(stream, this);
		}

		/// <summary>
		/// The users' cached login data, found by username.
		/// </summary>
		public class UserList : List<UserSettingsLocal>
		{
			public UserSettingsLocal this[string username]
			{
				get
				{
					UserSettingsLocal user = Find(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
					if (user == null)
					{
						user = new UserSettingsLocal() { Username = username };
						Add(user);
					}
					return user;
				}
			}
		}
	}
}
