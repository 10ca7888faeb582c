using MIRINOR.Common.Model;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Linq;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Helpers
{
	/// <summary>
	/// Shared crypto helpers: RSA with OAEP-SHA1 over UTF-16 text, and AES-CCM keyed by PBKDF2 from
	/// a password.
	/// </summary>
	public class SecurityHelperBase
	{
		// The private half of the content key (PKCS#1, base64) that opens downloaded content (DecryptPreparedData):
		// never built in; the app hands it in, or it is read from MIRINOR_CONTENT_KEY.
		public static string ContentKey = Environment.GetEnvironmentVariable("MIRINOR_CONTENT_KEY");

		/// <summary>
		/// ContentKey is read at each use, so a value set after start-up applies to the next
		/// decrypt. While it is null, DecryptRSA throws before decrypting anything.
		/// </summary>
		protected string RSApKey => ContentKey;

		protected readonly string B64key;

		protected readonly string SaltKey;

		protected readonly string IVKey;

		public readonly bool isUsingRSA = true;

		protected readonly string ver = "Verify";

		/// <summary>
		/// These are the settings for the first attempt. If that attempt throws, the AES paths
		/// retry with SHA1 and 2 iterations.
		/// </summary>
		protected int _iterations = 1000;

		protected int _keySize = 256;

		protected string _hash = "SHA256";

		protected string _salt = "YOUR_SALT_HERE";

		protected string _vector = "YOUR_VECTOR_HERE";

		public SecurityHelperBase()
		{
			// base64 key for aes
			B64key = "YOUR_AES_KEY_HERE";

			SaltKey = "YOUR_SALT_KEY_HERE";

			IVKey = "YOUR_IV_KEY_HERE";


		}
		/// <summary>
		/// Generates random key alpha numeric.
		/// </summary>
		/// <returns>The random key.</returns>
		/// <param name="length">Length.</param>
		public string GenerateRandomKey(int length = 120)
		{
			// 256 is a multiple of 64, so byte % 64 is uniform over 0–63. Dropping 62 and 63
			// leaves all 62 characters equally likely. Byte 200 gives 8, so '8'; byte 100 gives
			// 36, so 'a'.
			var rng = new RNGCryptoServiceProvider();
			var builder = new StringBuilder();

			var rand = new byte[1];
			var count = 0;
			while (count < length)
			{
				rng.GetBytes(rand);
				rand[0] = (byte)(rand[0] % 64);
				if (rand[0] < 62)
				{
					// 0-9 map to digits, 10-35 to upper case, 36-61 to lower case letters
					byte adj = (byte)(rand[0] <= 9 ? 48 : (rand[0] <= 35 ? 55 : 61));
					count++;
					builder.Append((char)(adj + rand[0]));
				}
			}

			return builder.ToString();
		}
		/// <summary>
		/// Returns raw random bytes, not hex text; a length of 0 gives an empty array.
		/// </summary>
		public byte[] GenerateRandomHexKey(int length = 120)
		{
			var rng = new RNGCryptoServiceProvider();

			var builder = new byte[length];

			var rand = new byte[1];
			var count = 0;
			while (count < length)
			{
				rng.GetBytes(rand);
				builder[count++] = rand[0];
			}

			return builder;
		}
		/// <summary>
		/// Needs an even number of hex digits: "0A1F" gives {0x0A, 0x1F}. With an odd count the
		/// last Substring throws. Null or blank input gives null.
		/// </summary>
		public byte[] EncodeToHexArray(string hex)
		{
			if (string.IsNullOrWhiteSpace(hex))
			{
				return (null);
			}

			int length = (hex.Length);
			byte[] data = (new byte[length / 2]);

			for (int i = 0; i < length; i += 2)
			{
				data[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			}

			return (data);
		}

		/// <summary>
		/// Upper-case hex with no separators: {0x0A, 0x1F} gives "0A1F". Null gives null.
		/// </summary>
		public string HexArrayToString(byte[] ba)
		{
			if (ba == null)
			{
				return (null);
			}

			string hex = BitConverter.ToString(ba).Replace("-", "");
			return (hex);
		}

		/// <summary>
		/// The RSA-opened yW is the password for jC. Bad JSON, a missing key, or a failed RSA or
		/// AES step is logged and gives null.
		/// </summary>
		public string DecryptPreparedData(string preparedData)
		{
			try
			{
				EncryptedDataModel model = JsonConvert.DeserializeObject<EncryptedDataModel>(preparedData);

				string decryptedKey = DecryptRSA(model.yW);

				string decryptedData = DecryptAES(model.jC, decryptedKey);

				return decryptedData;
			}
			catch (Exception ex)
			{
				DebugLog.Log("DecryptPreparedData Exception: " + ex.Message, DebugLogLevel.FATAL);
				return null;
			}
		}

		/// <summary>
		/// Bad base64 or a missing key throws rather than returning null; only a failed decryption
		/// is caught below.
		/// </summary>
		public string DecryptRSA(string b64Encoded)
		{
			RSAParameters privateKey = DecodeRSAPrivateKey();
			using (RSACryptoServiceProvider crypto = new RSACryptoServiceProvider())
			{
				crypto.ImportParameters(privateKey);

				byte[] plainBytes;
				byte[] encryptedData = Convert.FromBase64String(b64Encoded);

				try
				{
					plainBytes = crypto.Decrypt(encryptedData, RSAEncryptionPadding.OaepSHA1);
				}
				catch (Exception ex)
				{
					DebugLog.Log("DecryptRSA Exception: " + ex.Message, DebugLogLevel.FATAL);
					return null;
				}

				// UTF-16 is the encoding EncryptRSA uses, so the two round-trip.
				return Encoding.Unicode.GetString(plainBytes);
			}
		}

		/// <summary>
		/// Keyed with B64key, which is fixed at construction.
		/// </summary>
		public string Decrypt(string encryptedText)
		{
			return DecryptAESCCM(encryptedText, B64key, SaltKey, IVKey);
		}

		public string DeCrypt(string encryptedText)
		{
			// get the key at runtime by calling GetB64Key()
			return DecryptAESCCM(encryptedText, SecureStringHelper.FromSecureString(DeviceManager.GetB64Key()), SaltKey, IVKey);
		}

		public string EncryptRSA(string plainTextData, RSAParameters key)
		{
			using (RSACryptoServiceProvider crypto = new RSACryptoServiceProvider())
			{
				crypto.ImportParameters(key);
				byte[] plainBytes = Encoding.Unicode.GetBytes(plainTextData);
				byte[] encryptedBytes;

				try
				{
					encryptedBytes = crypto.Encrypt(plainBytes, RSAEncryptionPadding.OaepSHA1);
				}
				catch (Exception ex)
				{
					DebugLog.Log("EncryptRSA Exception: " + ex.Message, DebugLogLevel.FATAL);
					return null;
				}

				return Convert.ToBase64String(encryptedBytes);
			}
		}


		public string Encrypt(string plainText)
		{
			return EncryptAESCCM(plainText, B64key.ToCharArray(), SaltKey, IVKey);
		}

		public string EnCrypt(string plainText)
		{
			// get the key at runtime by calling GetB64Key()
			return EncryptAESCCM(plainText, SecureStringHelper.FromSecureString(DeviceManager.GetB64Key()).ToCharArray(), SaltKey, IVKey);
		}

		//Convert a string of Hex values to a byte array
		public byte[] StringToByteArray(string hex)
		{
			// Gives the same bytes as EncodeToHexArray for even input, but null throws and ""
			// gives an empty array.
			return Enumerable.Range(0, hex.Length)
							 .Where(x => x % 2 == 0)
							 .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
							 .ToArray();
		}

		/// <summary>
		/// Failures are logged and rethrown, unlike DecryptWifiConfig, which turns every failure
		/// into null.
		/// </summary>
		public virtual string EncryptWifiConfig(RemoteWifiConfig config, string password)
		{
			try
			{
				string json = JsonConvert.SerializeObject(config);
				return EncryptAES(json, password);
			}
			catch (Exception ex)
			{
				DebugLog.Log("EncryptWifiConfig Exception: " + ex.Message, DebugLogLevel.FATAL);
				throw;
			}
		}
		public string EncryptWifiConfig(RemoteWifiConfig config, char[] password)
		{
			try
			{
				string json = JsonConvert.SerializeObject(config);

				return EncryptAESCCM(json, password, _salt, _vector);
			}
			catch (Exception ex)
			{
				DebugLog.Log("EncryptWifiConfig Exception: " + ex.Message, DebugLogLevel.FATAL);
				throw;
			}
		}
		public RemoteWifiConfig DecryptWifiConfig(string encconfig, string password)
		{
			try
			{
				var configStr = DecryptAES(encconfig, password);
				// An empty result counts as a wrong passphrase; the catch below turns it into
				// null.
				if (configStr == "")
				{
					throw new Exception("invalidpassphrase");
				}
				var config = JsonConvert.DeserializeObject<RemoteWifiConfig>(configStr);
				return config;
			}
			catch
			{
				return null;
			}
		}

		public string EncryptUpdateData(string value, char[] password)
		{
			return EncryptAESCCM(value, password, _salt, _vector);
		}
		private string EncryptAES(string value, string password)
		{
			return EncryptAESCCM(value, password.ToCharArray(), _salt, _vector);
		}
		/// <summary>
		/// If the first derivation throws, there is one retry with SHA1 and 2 iterations; an
		/// exception from the retry reaches the caller.
		/// </summary>
		private string EncryptAESCCM(string value, char[] password, string salt, string vector)
		{
			string result = null ;
			try
			{
				result = GetPasswordBytesEncrypt(value, password, salt, vector, _hash, _iterations);
			}
			catch (Exception)
			{
				result = GetPasswordBytesEncrypt(value, password, salt, vector, "SHA1", 2);
			}

			return result;
		}
		// Each message gets a salt (16 bytes) and a nonce (12 bytes) of its own, written before the ciphertext
		// and its 128-bit tag; the key is PBKDF2's. The salt and vector given are the fixed ones of earlier data.
		private string GetPasswordBytesEncrypt(string value, char[] password, string salt, string vector, string hash, int iterations)
		{
			byte[] saltValueBytes = GenerateRandomHexKey(16);
			byte[] valueBytes = Encoding.UTF8.GetBytes(value);
			byte[] ivValueBytes = GenerateRandomHexKey(12);

			// _keySize 256 gives a 32-byte key, so AES-256. The password characters are taken as
			// UTF-8 bytes.
			byte[] passwordKeyBytes = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), saltValueBytes, iterations, new HashAlgorithmName(hash), _keySize / 8);

			CcmBlockCipher cipher = new CcmBlockCipher(new AesEngine());
			// The fixed associated text must match on decryption, or the tag check fails.
			cipher.Init(true, new AeadParameters(new KeyParameter(passwordKeyBytes), 128, ivValueBytes, Encoding.UTF8.GetBytes("Additional authenticated data")));

			int size = (valueBytes.Length);

			// Layout is 16 salt + 12 nonce + ciphertext + 16 tag bytes. A 10-byte value gives 54
			// bytes, which is 72 base64 characters.
			string srvdata = Convert.ToBase64String(saltValueBytes.Concat(ivValueBytes).Concat(cipher.ProcessPacket(valueBytes, 0, size)).ToArray());

			return srvdata;
		}

		private string DecryptAES(string value, string password)
		{
			return DecryptAESCCM(value, password, _salt, _vector);
		}
		/// <summary>
		/// Tries the current layout and then the older one, first with _hash and _iterations and
		/// then with SHA1 and 2. That makes up to four attempts, and the last failure propagates.
		/// </summary>
		protected virtual string DecryptAESCCM(string value, string password, string salt, string vector)
		{
			string result = null;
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

		private string GetPasswordBytesDecrypt(string value, string password, string salt, string vector, string hash, int iterations)
		{
			byte[] vectorBytes = Encoding.ASCII.GetBytes(vector);
			byte[] saltBytes = Encoding.ASCII.GetBytes(salt);
			byte[] valueBytes = Convert.FromBase64String(value);
			try
			{
				// as GetPasswordBytesEncrypt writes it: salt, nonce, then the ciphertext and its 128-bit tag
				CcmBlockCipher cipherN = new CcmBlockCipher(new AesEngine());
				cipherN.Init(false, new AeadParameters(new KeyParameter(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), valueBytes.Take(16).ToArray(), iterations, new HashAlgorithmName(hash), _keySize / 8)),
					128, valueBytes.Skip(16).Take(12).ToArray(), Encoding.UTF8.GetBytes("Additional authenticated data")));
				// 28 = 16 salt + 12 nonce. A tag mismatch makes ProcessPacket throw
				// InvalidCipherTextException, which sends the input to the older layout below.
				return Encoding.UTF8.GetString(cipherN.ProcessPacket(valueBytes, 28, valueBytes.Length - 28));
			}
			catch (Exception)
			{
				// written before with the fixed salt and vector: read below
			}
			// The older layout derives the key with PasswordDeriveBytes over the fixed salt. It
			// takes the nonce from the first 12 ASCII bytes of the vector and uses a 48-bit tag.
			// There is no prefix, so the whole input is ciphertext.
			byte[] passwordKeyBytes = new PasswordDeriveBytes(password, saltBytes, hash, iterations).GetBytes(_keySize / 8);

			CcmBlockCipher cipherD = new CcmBlockCipher(new AesEngine());
			cipherD.Init(false, new AeadParameters(new KeyParameter(passwordKeyBytes), 48, vectorBytes.Take(12).ToArray(), Encoding.UTF8.GetBytes("Additional authenticated data")));

			byte[] plainText = cipherD.ProcessPacket(valueBytes, 0, valueBytes.Length);
			return Encoding.UTF8.GetString(plainText);
		}

		/// <summary>
		/// Decodes the Base-64-Encoded RSA Private Key (PKCS#1) into the individual RSA parameters.
		/// </summary>
		/// <returns>the RSA parameters of the key</returns>
		private RSAParameters DecodeRSAPrivateKey()
		{
			// Expects PKCS#1 order: modulus, public exponent, private exponent, p, q, dp, dq,
			// qinv. An unknown header throws CryptographicException.
			byte[] MODULUS, E, D, P, Q, DP, DQ, IQ;

			BinaryReader binr = new BinaryReader(new MemoryStream(Convert.FromBase64String(RSApKey)));

			// ---------  Set up stream to decode the asn.1 encoded RSA private key  ------
			ushort twobytes = 0;
			int elems = 0;			// needed for some the following calculations.

			try
			{
				// read first two bytes; should be SEQUENCE(48) and length (3 byte format)
				twobytes = binr.ReadUInt16();
				// ReadUInt16 is little-endian, so the bytes 30 81 read as 0x8130.
				if (twobytes == 0x8130)	// one byte following total length.
				{
					binr.ReadByte();	// just advance the binary reader one byte.
				}
				else if (twobytes == 0x8230)	// two bytes following total length.
				{
					binr.ReadInt16();	// just advance the binary reader two bytes.
				}
				else {
					throw new CryptographicException("Wrong data");
				}

				// now should be version:  INTEGER(02) & value & 0;
				twobytes = binr.ReadUInt16();
				// Bytes 02 01 then 00 are an INTEGER of length 1 holding version 0.
				if (twobytes != 0x0102)
				{
					throw new CryptographicException("Wrong data");
				}
				if (binr.ReadByte() != 0x00)
				{
					throw new CryptographicException("Wrong data");
				}

				//------  all private key components are Integer sequences
				elems = GetIntegerSize(binr);
				MODULUS = binr.ReadBytes(elems);
				elems = GetIntegerSize(binr);
				E = binr.ReadBytes(elems);

				elems = GetIntegerSize(binr);
				D = binr.ReadBytes(elems);
				elems = GetIntegerSize(binr);
				P = binr.ReadBytes(elems);
				elems = GetIntegerSize(binr);
				Q = binr.ReadBytes(elems);

				elems = GetIntegerSize(binr);
				DP = binr.ReadBytes(elems);
				elems = GetIntegerSize(binr);
				DQ = binr.ReadBytes(elems);

				elems = GetIntegerSize(binr);
				IQ = binr.ReadBytes(elems);

				// Ensure field length is 128 byte (RSA2048) or 64 byte (RSA1024)

				EnsureLength(ref D, 256);

				// Leading zeros restore the sizes of a 2048-bit key: ImportParameters wants D as
				// long as the modulus and the five CRT values half that. That means 256 and 128
				// bytes, and 3 for an exponent of 65537. Longer fields stay as they are.
				EnsureLength(ref DP, 128);
				EnsureLength(ref DQ, 128);
				EnsureLength(ref E, 3);
				EnsureLength(ref IQ, 128);
				EnsureLength(ref MODULUS, 256);
				EnsureLength(ref P, 128);
				EnsureLength(ref Q, 128);

				RSAParameters RSAparams = new RSAParameters()
				{
					Modulus = MODULUS,
					Exponent = E,
					D = D,
					P = P,
					Q = Q,
					DP = DP,
					DQ = DQ,
					InverseQ = IQ,
				};

				return RSAparams;
			}
			finally
			{
				// Closed in finally, so the stream is released even when a check throws.
				binr.Close();
			}
		}

		/// <summary>
		/// Reads a SubjectPublicKeyInfo and keeps only the modulus and exponent. Any unexpected
		/// byte gives null; only bad base64 throws.
		/// </summary>
		public virtual RSACryptoServiceProvider DecodeX509PublicKey(string b64Encoded)
		{
			 // encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
			byte[] SeqOID = new byte[]{ 0x30,0x0D,0x06,0x09,0x2A,0x86,0x48,0x86,0xF7,0x0D,0x01,0x01,0x01,0x05,0x00 };
			/*! this is the OID we're looking for: 30 = tag for sequence, followed by number of bytes in the sequence
											  30   0D
											  06   09   -- this 06 is the tag for Object Identifier
											2A864886F70D010101 -- the actual OID, which is 9 bytes
											  05   00 -- and the NULL parameters
			*/

			// --- Set the raw cert data into the ASN1 parser
			byte[] x509Key = Convert.FromBase64String(b64Encoded);
			
			// ---------  Set up stream to read the asn.1 encoded SubjectPublicKeyInfo blob  ------

			using (MemoryStream ms = new MemoryStream(x509Key))
			{
				using (BinaryReader binaryReader = new BinaryReader(ms)) //wrap Memory Stream with BinaryReader for easy reading
				{
					try
					{
						ushort twobytes = binaryReader.ReadUInt16(); // read first two bytes; should be SEQUENCE(48) and length (3 byte format)
						switch (twobytes)
						{
							case 0x8130:
								binaryReader.ReadByte();    //advance 1 byte
								break;
							case 0x8230:
								binaryReader.ReadInt16();    //advance 2 bytes
								break;
							default:
								return null;
						}

						byte[] seq = binaryReader.ReadBytes(0x0f);  //read the Sequence OID

						if(!CompareBytearrays(seq, SeqOID))
						{
							return null;
						}

						twobytes = binaryReader.ReadUInt16();
						if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String 03 81)
							binaryReader.ReadByte();    //advance 1 byte
						else if (twobytes == 0x8203)
							binaryReader.ReadInt16();   //advance 2 bytes
						else
							return null;

						byte bt = binaryReader.ReadByte();
						if (bt != 0x00) //expect null byte next
							return null;

						twobytes = binaryReader.ReadUInt16();
						if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence 30 81)
							binaryReader.ReadByte();    //advance 1 byte
						else if (twobytes == 0x8230)
							binaryReader.ReadInt16();   //advance 2 bytes
						else
							return null;

						twobytes = binaryReader.ReadUInt16();
						byte lowbyte = 0x00;
						byte highbyte = 0x00;

						if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
							lowbyte = binaryReader.ReadByte();    // read next bytes which is bytes in modulus
						else if (twobytes == 0x8202)
						{
							highbyte = binaryReader.ReadByte(); //advance 2 bytes
							lowbyte = binaryReader.ReadByte();
						}
						else
							return null;
						// Bytes 02 82 01 01 give highbyte 1 and lowbyte 1, so 257; dropping the
						// leading zero below brings it to 256.
						int modInt = BitConverter.ToInt32(new byte[] { lowbyte, highbyte, 0x00, 0x00 }, 0);   //convert to int
						byte firstbyte = binaryReader.ReadByte();  //expect to be 0x00 (since we're expecting a 256 byte key)
						binaryReader.BaseStream.Seek(-1, SeekOrigin.Current);   //don't advance (so logic works for both 128 byte and 256 byte keys)

						if (firstbyte == 0x00) {
							binaryReader.ReadByte();    //if first byte (highest order) of modulus is zero, don't include. cryptoserviceprovider will reject a zero byte in modulus.
							modInt -= 1;	// adjustment
						}

						byte[] modulus = binaryReader.ReadBytes(modInt);   // read the modulus bytes

						if (binaryReader.ReadByte() != 0x02) //expect an Integer for the exponent data
							return null;
						// The length is a single byte: 02 03 01 00 01 reads 3 exponent bytes.
						int expBytes = (int)binaryReader.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
						byte[] exponent = binaryReader.ReadBytes(expBytes);

						// ------- create RSACryptoServiceProvider instance and initialize with public key -----

						RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
						RSAParameters RSAKeyInfo = new RSAParameters
						{
							Modulus = modulus,
							Exponent = exponent
						};
						rsa.ImportParameters(RSAKeyInfo);
						return rsa;
					}
					catch (Exception)
					{
						return null;
					}

				}
			}

		}
		private bool CompareBytearrays(byte[] array1, byte[] array2)
		{
			if (array1.Length != array2.Length)
				return false;
			int i = 0;
			foreach (byte c in array1)
			{
				if (c != array2[i])
					return false;
				i++;
			}
			return true;
		}

		/// <summary>
		/// Reads one DER INTEGER header and returns its length less any leading zero bytes, leaving
		/// the reader on the first non-zero byte. 02 81 81 00 followed by 128 bytes gives 128. A
		/// tag other than 02 gives 0.
		/// </summary>
		private int GetIntegerSize(BinaryReader binary)
		{
			byte bt = 0;
			byte lowbyte = 0x00;
			byte highbyte = 0x00;
			int count = 0;
			bt = binary.ReadByte();
			if (bt != 0x02)     // expect integer
				return 0;
			bt = binary.ReadByte();

			if (bt == 0x81)
				count = binary.ReadByte();  // data size is the following byte
			else if (bt == 0x82)
			{
				highbyte = binary.ReadByte();  // data size in next 2 bytes
				lowbyte = binary.ReadByte();
				byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
				count = BitConverter.ToInt32(modint, 0);
			}
			else
			{
				count = bt;     // we already have the data size
			}



			while (binary.ReadByte() == 0x00)
			{   //remove high order zeros in data
				count -= 1;
			}
			binary.BaseStream.Seek(-1, SeekOrigin.Current);     //last ReadByte wasn't a removed zero, so back up a byte
			return count;
		}

		/// <summary>
		/// Left-pads with zeros, which keeps the big-endian value: 127 bytes become 128 with one
		/// zero in front. Null or long-enough arrays are left alone.
		/// </summary>
		private void EnsureLength(ref byte[] data, int desiredLength)
		{
			if (data == null || data.Length >= desiredLength)
			{
				return;
			}
			var missing = desiredLength - data.Length;
			var extended = new byte[desiredLength];
			Array.Copy(data, 0, extended, missing, data.Length);
			data = extended;
		}
    }
}
