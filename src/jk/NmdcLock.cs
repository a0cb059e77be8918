using System;
using System.Text;

namespace jk {
	/// <summary>
	/// The lock/key challenge of the NMDC handshake, used by the hub client and the peer
	/// connections alike. A lock is sent in "$Lock &lt;lock&gt; Pk=&lt;pk&gt;"; the other side answers with
	/// "$Key &lt;key&gt;", where the key is computed from the lock by the documented transform.
	/// </summary>
	public class NmdcLock {
		private static readonly Random random = new Random();

		/// <summary>
		/// A new lock, as the argument of "$Lock ": random lock text followed by " Pk=" and the
		/// client's identification.
		/// </summary>
		public static string MakeLock() {
			StringBuilder sb = new StringBuilder();
			lock (random) {
				int length = 48 + random.Next(32);
				for (int i = 0; i < length; i++) {
					sb.Append((char)('A' + random.Next(26)));
				}
			}
			return sb.ToString() + " Pk=HUBCONNECTCLIENT";
		}

		/// <summary>
		/// The key answering a lock. The lock may be given with or without its " Pk=" part. Each key
		/// byte is the XOR of two neighbouring lock bytes (the first also with the last two and 5),
		/// nibble-swapped; the bytes 0, 5, 36, 96, 124 and 126 are written as /%DCNxxx%/.
		/// </summary>
		public static string ToKey(string lockText) {
			int pk = lockText.IndexOf(" Pk=");
			if (pk != -1) {
				lockText = lockText.Substring(0, pk);
			}
			int len = lockText.Length;
			if (len < 3) {
				return "";
			}
			StringBuilder key = new StringBuilder(len * 2);
			for (int i = 0; i < len; i++) {
				int k;
				if (i == 0) {
					k = lockText[0] ^ lockText[len - 1] ^ lockText[len - 2] ^ 5;
				} else {
					k = lockText[i] ^ lockText[i - 1];
				}
				k &= 0xFF;
				k = ((k << 4) & 0xF0) | ((k >> 4) & 0x0F);
				switch (k) {
					case 0:
					case 5:
					case 36:
					case 96:
					case 124:
					case 126:
						key.Append("/%DCN").Append(k.ToString("000")).Append("%/");
						break;
					default:
						key.Append((char)k);
						break;
				}
			}
			return key.ToString();
		}
	}
}
