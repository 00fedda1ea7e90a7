using System;
using PRIRONOR.Util;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The base of the program's saved settings records.
	/// </summary>
	[Serializable]
	public class MTConfigRecBase
	{
		/// <summary>
		/// The prototype crypto object: a record clones it and keys the clone (e.g. with the user's
		/// password) to encrypt the secrets it keeps.
		/// </summary>
		public static ICrypto CryptoObj = new CryptoAES(null, null);
	}
}
