using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR.Util
{
	/// <summary>
	/// AES-256 text encryption keyed by a pass phrase. The AES and HMAC keys are derived from CryptKey
	/// (and the salt, if given) by PBKDF2. The output is Base64 of IV + cipher text + HMAC-SHA256, so a
	/// wrong key or changed text makes DecryptStr2Str throw a CryptographicException.
	/// </summary>
	public class CryptoAES : ICrypto
	{
		private const string AppSalt = "PRIRONOR.CryptoAES";
		private const int Iterations = 10000;
		private readonly string _salt;
		private string _cryptKey;
		private byte[] _aesKey;
		private byte[] _macKey;

		public CryptoAES(string key, string salt)
		{
			_salt = salt;
			CryptKey = key;
		}

		/// <summary>
		/// The pass phrase; setting it derives the keys.
		/// </summary>
		public string CryptKey
		{
			get { return _cryptKey; }
			set
			{
				_cryptKey = value;
				_aesKey = null;
				_macKey = null;
				if (value == null) return;
				using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(value, Encoding.UTF8.GetBytes(AppSalt + _salt), Iterations, HashAlgorithmName.SHA256))
				{
					_aesKey = pbkdf2.GetBytes(32);
					_macKey = pbkdf2.GetBytes(32);
				}
			}
		}

		/// <summary>
		/// The text encrypted as Base64; null for null.
		/// </summary>
		public string EncryptStr2Str(string text)
		{
			if (text == null) return null;
			if (_aesKey == null) throw new CryptographicException("No CryptKey set");
			using (Aes aes = Aes.Create())
			{
				aes.Key = _aesKey;
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher;
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
					cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
				byte[] data = aes.IV.Concat(cipher).ToArray();
				return Convert.ToBase64String(data.Concat(Mac(data)).ToArray());
			}
		}

		/// <summary>
		/// The text back from EncryptStr2Str's Base64; null for null.
		/// </summary>
		public string DecryptStr2Str(string text)
		{
			if (text == null) return null;
			if (_aesKey == null) throw new CryptographicException("No CryptKey set");
			byte[] all = Convert.FromBase64String(text);
			if (all.Length < 16 + 32) throw new CryptographicException("Encrypted text too short");
			byte[] data = all.Take(all.Length - 32).ToArray();
			if (!Mac(data).SequenceEqual(all.Skip(data.Length))) throw new CryptographicException("Wrong key or damaged text");
			using (Aes aes = Aes.Create())
			{
				aes.Key = _aesKey;
				aes.IV = data.Take(16).ToArray();
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
			}
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		private byte[] Mac(byte[] data)
		{
			using (HMACSHA256 hmac = new HMACSHA256(_macKey))
				return hmac.ComputeHash(data);
		}
	}
}
