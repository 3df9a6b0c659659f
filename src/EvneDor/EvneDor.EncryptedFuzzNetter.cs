/*
 * Extends the basic client so request bodies can be gzip-compressed and XOR-masked with a
 * keystream built from a per-request key, and responses are unmasked when the server names a key
 * in the OBFUSC response header. A time-seeded generator advances once per request in
 * PopulateRequestHeaders, and its seed hash is used both as the outgoing header value and as the
 * key for the body. The header and the body therefore only agree if headers are populated before
 * the body bytes are generated.
 */
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;

namespace EvneDor
{
	public class EncryptedFuzzNetter : BasicFuzzNetter
	{

		/// <summary>
		/// Off by default; when set, it enables both the key header and the masking of request
		/// bodies.
		/// </summary>
		public bool EncryptionEnabled;

		public EncryptedFuzzNetter(List<string> endPointUrls) : base(endPointUrls, 30)
		{
			SeedObfuscKeyGenerator();
		}

		public EncryptedFuzzNetter(List<string> endPointUrls, Options defaultOptions) : base(endPointUrls, defaultOptions, 30)
		{
			SeedObfuscKeyGenerator();
		}

		FuzzNetRandom ObfuscKeyGenerator = new FuzzNetRandom();
		void SeedObfuscKeyGenerator()
		{
			// The tick count is split into 32-bit halves, and four ints built from them seed the
			// generator; the product and the difference wrap on overflow.
			long mask = System.DateTime.Now.Ticks;
			int top = (int)((mask >> 32) & 0xFFFFFFFF);
			int bottom = (int)((mask) & 0xFFFFFFFF);

			ObfuscKeyGenerator.ReSeed(new int[]{ bottom, top, bottom * top, bottom-top });
		}

		public override void HandleResponses (WWW www, FuzzNetRequest[] requests, Options options)
		{
			byte[] og_bytes = www.bytes;

			if (www.responseHeaders.ContainsKey("OBFUSC"))
			{
				og_bytes = Encrypt(og_bytes, www.responseHeaders["OBFUSC"], Unity.IO.Compression.CompressionMode.Decompress);
			}

			UTF8Encoding utf8 = new UTF8Encoding();
			HandleResponses(utf8.GetString(og_bytes), requests, options);
		}

		protected virtual string GetEncryptionKey()
		{
			// The leading Z tells Encrypt to compress before masking.
			return "Z" + ObfuscKeyGenerator.ExportSeedHash();
		}

		protected override byte[] GenerateRequestBytes(string requestString)
		{
			byte[] og_bytes = base.GenerateRequestBytes(requestString);

			if (EncryptionEnabled)
			{
				og_bytes = Encrypt(og_bytes, GetEncryptionKey(), Unity.IO.Compression.CompressionMode.Compress);
			}

			return og_bytes;
		}

		/// <summary>
		/// Applies the same XOR in both directions: when sending it compresses first and then
		/// masks, and when receiving it unmasks first and then decompresses. Bytes are masked in
		/// place, four per generator call; for example, byte 5 uses byte 1 of the second block.
		/// </summary>
		byte[] Encrypt(byte[] bytes, string key, Unity.IO.Compression.CompressionMode compressionMode)
		{
			bool compress = false;
			// a key prefixed with "Z" marks a compressed payload.
			if (key.StartsWith("Z"))
			{
				key = key.Substring(1);
				compress = true;
			}

			FuzzNetRandom rand = new FuzzNetRandom();
			rand.ReSeed(key);

			if (compress && compressionMode == Unity.IO.Compression.CompressionMode.Compress)
			{
				using (var sourceStream = new System.IO.MemoryStream())
				{
					using (var compressionStream = new Unity.IO.Compression.GZipStream(sourceStream, compressionMode))
					{
						compressionStream.Write(bytes, 0, bytes.Length);
					}
					bytes = sourceStream.ToArray();
				}
			}

			byte[] qryptor = null;
			for (int i = 0; i < bytes.Length; i++)
			{
				if (i % 4 == 0)
				{
					qryptor = rand.NextAsBytes();
				}
				bytes[i] = (byte)(((byte)bytes[i]) ^ qryptor[i % 4]);
			}

			if(compress && compressionMode == Unity.IO.Compression.CompressionMode.Decompress)
			{
				using (var sourceStream = new System.IO.MemoryStream(bytes))
				{
					using(var compressionStream = new Unity.IO.Compression.GZipStream(sourceStream, compressionMode))
					{
						bytes = new byte[0];
						byte[] buffer = new byte[1024];
						int nRead;
						// The output grows by one 1024-byte chunk at a time until the stream is
						// exhausted.
						while ((nRead = compressionStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							byte[] temp = bytes;
							bytes = new byte[temp.Length + nRead];
							System.Array.Copy(temp, bytes, temp.Length);
							System.Array.Copy(buffer, 0, bytes, temp.Length, nRead);
						}
					}
				}
			}

			return bytes;
		}

		public override void PopulateRequestHeaders (Dictionary<string, string> headers, Options options)
		{
			base.PopulateRequestHeaders (headers, options);

			// Advances on every request, even with encryption off, so each request gets a fresh
			// key.
			ObfuscKeyGenerator.Next();

			if (EncryptionEnabled)
			{
				headers["obfusc"] = GetEncryptionKey();
			}
		}
	}
}
