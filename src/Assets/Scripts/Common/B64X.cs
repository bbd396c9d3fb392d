/*
 * Turns text into Base64 after XOR-ing its UTF-8 bytes with a key that repeats. XOR with the same
 * key undoes itself, so every decode path runs the same private Encode. Encode and Decode use the
 * shared Key, while Encrypt and Decrypt take a key string from the caller.
 */
using System;
using System.Text;

namespace Assets.Scripts.Common {
	/// <summary>
	/// Base64-XOR
	/// </summary>
	public class B64X {
		/// <summary>
		/// A new GUID is made each time the class loads, so text from Encode can only be decoded
		/// within the same run.
		/// </summary>
		public static byte[] Key = Guid.NewGuid().ToByteArray();

		public static string Encode(string value) {
			return Convert.ToBase64String(Encode(Encoding.UTF8.GetBytes(value), Key));
		}

		public static string Decode(string value) {
			return Encoding.UTF8.GetString(Encode(Convert.FromBase64String(value), Key));
		}

		public static string Encrypt(string value, string key) {
			return Convert.ToBase64String(Encode(Encoding.UTF8.GetBytes(value), Encoding.UTF8.GetBytes(key)));
		}

		public static string Decrypt(string value, string key) {
			return Encoding.UTF8.GetString(Encode(Convert.FromBase64String(value), Encoding.UTF8.GetBytes(key)));
		}

		/// <summary>
		/// Changes the given array in place and returns it. The key index wraps around, so a 3-byte
		/// key is applied to bytes 0,1,2,0,1,... of the input.
		/// </summary>
		private static byte[] Encode(byte[] bytes, byte[] key) {
			int i = 0;

			for(int l = 0; l < bytes.Length; l++) {
				bytes[l] ^= key[i];
				if (++i == key.Length) {
					i = 0;
				}
			}

			return bytes;
		}
	}
}
