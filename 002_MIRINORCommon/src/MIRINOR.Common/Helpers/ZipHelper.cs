/*
 * Zip gzips the UTF-8 text, puts the uncompressed byte count in front as a 4-byte BitConverter
 * integer and Base64-encodes the result; UnZip reads that count to size its buffer and
 * decompresses the rest. For example, "héllo" is 6 UTF-8 bytes, so the first four bytes hold 6.
 * BitConverter uses the machine's byte order, so both ends must share endianness.
 */
using System;
using System.Text;
using System.IO.Compression;
using System.IO;

namespace MIRINOR.Common.Helpers
{
	public class ZipHelper
	{
		public static string Zip(string text)
		{
			byte[] clear = Encoding.UTF8.GetBytes(text);

			MemoryStream memoryStream = new MemoryStream();
			
			// leaveOpen keeps memoryStream usable after the gzip stream is disposed, and only that
			// disposal writes the final compressed block.
			using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
			{
				gzipStream.Write(clear, 0, clear.Length);
			}

			memoryStream.Position = 0;
			var compressed = new byte[memoryStream.Length];
			memoryStream.Read(compressed, 0, compressed.Length);

			var gzBuffer = new byte[compressed.Length + 4];
			System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
			System.Buffer.BlockCopy(BitConverter.GetBytes(clear.Length), 0, gzBuffer, 0, 4);
			return Convert.ToBase64String(gzBuffer);

		}

		public static string UnZip(string compressedText)
		{
			var gzBuffer = Convert.FromBase64String(compressedText);
			using (MemoryStream memoryStream = new MemoryStream())
			{
			   var msgLength = BitConverter.ToInt32(gzBuffer, 0);
				memoryStream.Write(gzBuffer, 4, gzBuffer.Length - 4);

				var buffer = new byte[msgLength];

				memoryStream.Position = 0;
				using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
				{
					int offset = 0;
					int read;
					// Read may return fewer bytes than asked, so the loop runs until the buffer
					// holds msgLength bytes or the stream ends.
					while (offset < buffer.Length && (read = gzipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
					{
						offset += read;
					}
				}				
				return Encoding.UTF8.GetString(buffer);
			}
		}
	}
}
