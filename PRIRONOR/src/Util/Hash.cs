using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Base64 digests of text and files.
	/// </summary>
	public static class Hash
	{
		/// <summary>
		/// The Base64 digest, by the named algorithm (e.g. "SHA256"), of the UTF-8 text followed by the salt.
		/// </summary>
		public static string ComputeHash(string text, string algorithm, byte[] salt)
		{
			byte[] textBytes = Encoding.UTF8.GetBytes(text);
			byte[] data = new byte[textBytes.Length + (salt?.Length ?? 0)];
			textBytes.CopyTo(data, 0);
			salt?.CopyTo(data, textBytes.Length);
			using (HashAlgorithm hasher = HashAlgorithm.Create(algorithm))
				return Convert.ToBase64String(hasher.ComputeHash(data));
		}

		/// <summary>
		/// The Base64 SHA-256 of the file's bytes.
		/// </summary>
		public static string ComputeFileHash(string path)
		{
			using (SHA256 sha = SHA256.Create())
			using (FileStream stream = File.OpenRead(path))
				return Convert.ToBase64String(sha.ComputeHash(stream));
		}
	}
}
