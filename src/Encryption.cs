using System;
using System.IO;
using System.Security.Cryptography;

namespace Encryption
{
	/// <summary>
	/// The algorithm names PasswordManager tests for. All three are AES (Rijndael with a 128-bit
	/// block); Rijndael256 uses a 256-bit derived key, the others a 128-bit one.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		Rijndael,
		Rijndael256,
		RijndaelManaged
	}

	#region Transform factory
	/// <summary>
	/// Builds the cipher for Encryptor and Decryptor. Callers pass keys and IVs of any length
	/// (the 8-byte "password", a padded master key, the 8-byte "init vec"), so a valid AES key is
	/// taken from the SHA-256 hash of the key bytes, and an IV that is not 16 bytes long is
	/// replaced by the first 16 bytes of its own hash. The same bytes always give the same cipher.
	/// </summary>
	internal class EncryptTransformer
	{
		internal static SymmetricAlgorithm Create(EncryptionAlgorithm algorithm, byte[] key, byte[] iv)
		{
			if (key == null || key.Length == 0)
				throw new CryptographicException("No key was provided for " + algorithm.ToString() + ".");
			if (iv == null)
				throw new CryptographicException("No initialization vector was provided for " + algorithm.ToString() + ".");

			SymmetricAlgorithm alg = new RijndaelManaged();
			alg.BlockSize = 128;
			alg.Mode = CipherMode.CBC;
			alg.Padding = PaddingMode.PKCS7;
			alg.KeySize = (algorithm == EncryptionAlgorithm.Rijndael256) ? 256 : 128;
			alg.Key = Resize(Hash(key), alg.KeySize / 8);
			alg.IV = (iv.Length == 16) ? iv : Resize(Hash(iv), 16);
			return alg;
		}

		private static byte[] Hash(byte[] data)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(data);
			}
		}

		private static byte[] Resize(byte[] data, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, result, Math.Min(length, data.Length));
			return result;
		}

		/// <summary>
		/// Runs the whole buffer through the transform and returns the output.
		/// </summary>
		internal static byte[] Run(ICryptoTransform transform, byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
					cs.FlushFinalBlock();
				}
				return ms.ToArray();
			}
		}
	}
	#endregion

	#region Encryptor
	/// <summary>
	/// Encrypts with the IV set beforehand. When no IV is set, a random one is made and can be
	/// read back from IV after Encrypt.
	/// </summary>
	public class Encryptor
	{
		private EncryptionAlgorithm algorithmID;
		private byte[] initVec = null;
		private byte[] encKey = null;

		public Encryptor(EncryptionAlgorithm algId)
		{
			algorithmID = algId;
		}

		#region Properties
		public byte[] IV
		{
			get { return initVec; }
			set { initVec = value; }
		}

		/// <summary>
		/// The key bytes given to the last Encrypt, as given (not the derived AES key).
		/// </summary>
		public byte[] Key
		{
			get { return encKey; }
		}
		#endregion

		public byte[] Encrypt(byte[] bytesData, byte[] bytesKey)
		{
			if (bytesData == null)
				throw new ArgumentNullException("bytesData");
			encKey = bytesKey;
			if (initVec == null)
			{
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					initVec = new byte[16];
					rng.GetBytes(initVec);
				}
			}
			using (SymmetricAlgorithm alg = EncryptTransformer.Create(algorithmID, bytesKey, initVec))
			using (ICryptoTransform transform = alg.CreateEncryptor())
			{
				return EncryptTransformer.Run(transform, bytesData);
			}
		}
	}
	#endregion

	#region Decryptor
	/// <summary>
	/// Decrypts with the IV and key used to encrypt. A wrong key almost always fails the padding
	/// check and throws CryptographicException; in the rare case it does not, the bytes returned
	/// are not the original text.
	/// </summary>
	public class Decryptor
	{
		private EncryptionAlgorithm algorithmID;
		private byte[] initVec = null;

		public Decryptor(EncryptionAlgorithm algId)
		{
			algorithmID = algId;
		}

		#region Properties
		public byte[] IV
		{
			get { return initVec; }
			set { initVec = value; }
		}
		#endregion

		public byte[] Decrypt(byte[] bytesData, byte[] bytesKey)
		{
			if (bytesData == null)
				throw new ArgumentNullException("bytesData");
			using (SymmetricAlgorithm alg = EncryptTransformer.Create(algorithmID, bytesKey, initVec))
			using (ICryptoTransform transform = alg.CreateDecryptor())
			{
				return EncryptTransformer.Run(transform, bytesData);
			}
		}
	}
	#endregion
}
