/*
 * FastEncrypt writes a fixed three-byte header and then each input byte XORed with one constant
 * key. FastDecrypt reads past three bytes and applies the same XOR, which restores every byte.
 */
using System.IO;

/// <summary>
/// Light obfuscation of saved files: a 3-byte header, then every byte XOR 165.
/// </summary>
public static class SecurityUtil
{
	static readonly byte[] header = { (byte)'M', (byte)'S', (byte)'2' };
	const byte key = 165;

	public static void FastEncrypt(Stream from, Stream to)
	{
		to.Write(header, 0, header.Length);
		Xor(from, to);
	}

	public static void FastDecrypt(Stream from, Stream to)
	{
		byte[] found = new byte[header.Length];
		// A single Read call must return all three header bytes, or decryption stops here.
		if (from.Read(found, 0, found.Length) != found.Length)
		{
			throw new IOException("Encrypted stream too short");
		}
		Xor(from, to);
	}

	static void Xor(Stream from, Stream to)
	{
		byte[] buffer = new byte[4096];
		int count;
		while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
		{
			for (int i = 0; i < count; i++)
			{
				buffer[i] ^= key;
			}
			to.Write(buffer, 0, count);
		}
	}
}
