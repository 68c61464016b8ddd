using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Compressed files: the player's data files (JSON, deflated and obfuscated by SecurityUtil) and single files
/// inside zip archives.
/// </summary>
public static class ZipUtil
{
	public static Dictionary<string, object> LoadJSONEncrypted(string path)
	{
		using (FileStream file = File.OpenRead(path))
		using (var decrypted = new MemoryStream())
		{
			SecurityUtil.FastDecrypt(file, decrypted);
			decrypted.Seek(0, SeekOrigin.Begin);
			using (var inflater = new DeflateStream(decrypted, CompressionMode.Decompress))
			using (var reader = new StreamReader(inflater, System.Text.Encoding.UTF8))
			{
				return JSON.DeserializeString(reader.ReadToEnd());
			}
		}
	}

	public static void SaveJSONEncrypted(Dictionary<string, object> dictionary, string path)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		using (var deflated = new MemoryStream())
		{
			using (var deflater = new DeflateStream(deflated, CompressionMode.Compress, true))
			{
				JSON.SaveToStream(deflater, dictionary);
			}
			deflated.Seek(0, SeekOrigin.Begin);
			using (FileStream file = File.Create(path))
			{
				SecurityUtil.FastEncrypt(deflated, file);
			}
		}
	}

	/// <summary>Copies the file of that name inside the zip archive to output.</summary>
	public static void UnpackFile(string filename, Stream zipStream, Stream output)
	{
		using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
		{
			ZipArchiveEntry entry = archive.GetEntry(filename);
			if (entry == null)
			{
				throw new FileNotFoundException("Not in the zip archive", filename);
			}
			using (Stream input = entry.Open())
			{
				input.CopyTo(output);
			}
		}
	}

	/// <summary>Puts input into the zip archive (a new one when the stream is empty) as the file of that name.</summary>
	public static void PackFile(string filename, Stream input, Stream zipStream)
	{
		using (var archive = new ZipArchive(zipStream, zipStream.Length == 0 ? ZipArchiveMode.Create : ZipArchiveMode.Update, true))
		{
			ZipArchiveEntry old = archive.Mode == ZipArchiveMode.Update ? archive.GetEntry(filename) : null;
			if (old != null)
			{
				old.Delete();
			}
			using (Stream output = archive.CreateEntry(filename).Open())
			{
				input.CopyTo(output);
			}
		}
	}
}
