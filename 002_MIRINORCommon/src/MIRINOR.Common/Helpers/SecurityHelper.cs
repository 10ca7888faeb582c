/*
 * Opens AES-CCM messages in two ways, both through BouncyCastle's CCM mode over AES. Decrypt takes
 * the key, ciphertext, tag and nonce as hex strings and checks a 128-bit tag. DeCryptToByteArray
 * reads base64 data sealed under the base class's fixed key, salt and vector. It derives the AES
 * key from that password with PasswordDeriveBytes and checks a 48-bit tag. If the first attempt
 * throws, for example on a tag mismatch, it retries once with SHA1 and 2 iterations.
 */
using System;
using System.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using System.Text;
using System.Security.Cryptography;

namespace MIRINOR.Common.Helpers
{
	public class SecurityHelper : SecurityHelperBase
	{
		public static readonly SecurityHelper Instance = new SecurityHelper();
		public string Decrypt(string key, string ciphertext, string tag, string nonce, string associatedText = null)
		{
			byte[] hextag = EncodeToHexArray(tag);
			byte[] hexciphertext = EncodeToHexArray(ciphertext);
			byte[] hexkey = EncodeToHexArray(key);

			byte[] hexassociatedText = new byte[0]; // optional

			byte[] hexnonce = EncodeToHexArray(nonce);

			if (!string.IsNullOrWhiteSpace(associatedText))
			{
				hexassociatedText = EncodeToHexArray(associatedText);
			}

			CcmBlockCipher cipher = new CcmBlockCipher(new AesEngine());
			// The tag size is given in bits, so 128 means a 16-byte tag. Only the first 12 bytes
			// of the nonce are used.
			AeadParameters aee = new AeadParameters(new KeyParameter(hexkey), 128, hexnonce.Take(12).ToArray(), hexassociatedText);

			// CCM decryption reads the tag from the end of its input, so the tag is appended after
			// the ciphertext.
			byte[] encryptedBytes = new byte[hexciphertext.Length + hextag.Length];
			Array.Copy(hexciphertext, 0, encryptedBytes, 0, hexciphertext.Length);
			Array.Copy(hextag, 0, encryptedBytes, hexciphertext.Length, hextag.Length);

			cipher.Init(false, aee);
			byte[] decyptPlaintextData = new byte[cipher.GetOutputSize(encryptedBytes.Length)];

			var outLength = cipher.ProcessBytes(
						encryptedBytes, 0,
						encryptedBytes.Length,
						decyptPlaintextData, 0);

			// DoFinal checks the tag and throws if it does not match, so a wrong key or altered
			// data never returns text.
			cipher.DoFinal(decyptPlaintextData, outLength);

			return Encoding.UTF8.GetString(decyptPlaintextData);
		}

		public byte[] DeCryptToByteArray(string encryptedText)
		{
			return DecryptAESCCMToByteArray(encryptedText, B64key, SaltKey, IVKey);
		}

		protected byte[] DecryptAESCCMToByteArray(string value, string password, string salt, string vector)
		{
			byte[] result = null;
			try
			{
				result = GetPasswordBytesDecrypt(value, password, salt, vector, _hash, _iterations);
			}
			catch (Exception)
			{
				result = GetPasswordBytesDecrypt(value, password, salt, vector, "SHA1", 2);
			}

			return result;
		}

		private byte[] GetPasswordBytesDecrypt(string value, string password, string salt, string vector, string hash, int iterations)
		{
			byte[] vectorBytes = Encoding.ASCII.GetBytes(vector);
			byte[] saltBytes = Encoding.ASCII.GetBytes(salt);
			byte[] valueBytes = Convert.FromBase64String(value);
			// With _keySize at 256, this yields a 32-byte AES key.
			byte[] passwordKeyBytes = new PasswordDeriveBytes(password, saltBytes, hash, iterations).GetBytes(_keySize / 8);

			CcmBlockCipher cipherD = new CcmBlockCipher(new AesEngine());
			// 48 bits is a 6-byte tag, which ProcessPacket expects at the end of valueBytes.
			cipherD.Init(false, new AeadParameters(new KeyParameter(passwordKeyBytes), 48, vectorBytes.Take(12).ToArray(), Encoding.UTF8.GetBytes("Additional authenticated data")));

			byte[] plainText = cipherD.ProcessPacket(valueBytes, 0, valueBytes.Length);

			return plainText;
		}

	}
}
