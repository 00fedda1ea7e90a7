using System;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Encrypts and decrypts text with a key. Clone a prototype and set its CryptKey to get a
	/// crypto object of the same kind for another key.
	/// </summary>
	public interface ICrypto : ICloneable
	{
		string CryptKey { get; set; }
		string EncryptStr2Str(string text);
		string DecryptStr2Str(string text);
	}
}
