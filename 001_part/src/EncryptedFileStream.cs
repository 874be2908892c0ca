using System.IO;

/// <summary>
/// A text file kept encrypted with SolvaraAES (the save file).
/// </summary>
public static class EncryptedFileStream
{
	/// <summary>
	/// The decrypted text of the file, or null when there is no file.
	/// </summary>
	public static string Read(string path)
	{
		if (!File.Exists(path))
			return null;

		return SolvaraAES.Instance.Decrypt(File.ReadAllText(path));
	}

	public static void Write(string path, string text)
	{
		File.WriteAllText(path, SolvaraAES.Instance.Encrypt(text));
	}
}
