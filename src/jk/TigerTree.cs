using System;
using System.Collections;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;

namespace jk
{
	/// <summary>
	/// The Tiger tree hash (TTH) of a file: Tiger over 1024-byte leaves (prefixed 0x00) combined
	/// pairwise (prefixed 0x01), the root in base32. Results are kept per path, size and time, so a
	/// share refresh hashes only new or changed files.
	/// </summary>
	internal static class TigerTree
	{
		private static readonly Hashtable cache = new Hashtable();

		/// <summary>
		/// The root hash of the file, or null when it cannot be read.
		/// </summary>
		internal static string HashFile(string path, long size)
		{
			string key;
			try
			{
				key = path + "|" + size + "|" + File.GetLastWriteTimeUtc(path).Ticks;
			}
			catch (Exception)
			{
				return null;
			}
			lock (cache)
			{
				if (cache.ContainsKey(key))
				{
					return (string) cache[key];
				}
			}
			string hash = null;
			try
			{
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					hash = Base32(Root(stream));
				}
			}
			catch (Exception)
			{
			}
			lock (cache)
			{
				cache[key] = hash;
			}
			return hash;
		}

		private static byte[] Root(Stream stream)
		{
			ArrayList level = new ArrayList();
			byte[] block = new byte[1024];
			int read;
			do
			{
				read = ReadBlock(stream, block);
				if (read > 0 || level.Count == 0)
				{
					level.Add(Digest(0, block, read, null));
				}
			}
			while (read == block.Length);
			while (level.Count > 1)
			{
				ArrayList next = new ArrayList();
				for (int i = 0; i < level.Count; i += 2)
				{
					if (i + 1 < level.Count)
					{
						byte[] left = (byte[]) level[i];
						next.Add(Digest(1, left, left.Length, (byte[]) level[i + 1]));
					}
					else
					{
						next.Add(level[i]);
					}
				}
				level = next;
			}
			return (byte[]) level[0];
		}

		private static int ReadBlock(Stream stream, byte[] block)
		{
			int total = 0;
			int n;
			while (total < block.Length && (n = stream.Read(block, total, block.Length - total)) > 0)
			{
				total += n;
			}
			return total;
		}

		private static byte[] Digest(byte prefix, byte[] data, int length, byte[] more)
		{
			TigerDigest tiger = new TigerDigest();
			tiger.Update(prefix);
			tiger.BlockUpdate(data, 0, length);
			if (more != null)
			{
				tiger.BlockUpdate(more, 0, more.Length);
			}
			byte[] result = new byte[tiger.GetDigestSize()];
			tiger.DoFinal(result, 0);
			return result;
		}

		private static string Base32(byte[] data)
		{
			const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
			StringBuilder text = new StringBuilder();
			int buffer = 0;
			int bits = 0;
			foreach (byte b in data)
			{
				buffer = (buffer << 8) | b;
				bits += 8;
				while (bits >= 5)
				{
					text.Append(alphabet[(buffer >> (bits - 5)) & 31]);
					bits -= 5;
				}
			}
			if (bits > 0)
			{
				text.Append(alphabet[(buffer << (5 - bits)) & 31]);
			}
			return text.ToString();
		}
	}
}
