// Stand-in for CLZF2, the public C# port of the LZF compressor: the same two calls, handing on to
// System.IO.Compression (gzip, after the length of the data in 4 bytes).
using System;
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		var output = new MemoryStream();
		output.Write(BitConverter.GetBytes(inputBytes.Length), 0, 4);
		using (var zip = new GZipStream(output, CompressionLevel.Fastest))
			zip.Write(inputBytes, 0, inputBytes.Length);
		return output.ToArray();
	}

	/// <summary>
	/// Null when the data is not what Compress made (bad checksum, cut short, wrong length).
	/// </summary>
	public static byte[] Decompress(byte[] inputBytes)
	{
		if (inputBytes.Length < 4)
			return null;
		try
		{
			using (var zip = new GZipStream(new MemoryStream(inputBytes, 4, inputBytes.Length - 4), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				zip.CopyTo(output);
				return output.Length == BitConverter.ToInt32(inputBytes, 0) ? output.ToArray() : null;
			}
		}
		catch (InvalidDataException)
		{
			return null;
		}
	}
}
