using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES-256-CBC of the game's requests and replies, its save file and the values it keeps in
/// PlayerPrefs. Texts are UTF-8, ciphers and vectors travel as Base64. A request takes a fresh
/// vector (GenerateEncryptionVectorString), sent next to its data as "iv", and the reply is encrypted
/// with the same one; the forms without a vector use the fixed one of the key.
/// </summary>
public class SolvaraAES
{
	private const string PASSPHRASE = "Hq7#Lw2!vR9zT4mK8xN3pJ6sD1fG5bC0";

	public static readonly SolvaraAES Instance = new SolvaraAES();

	private readonly byte[] _key;
	private readonly byte[] _fixedVector;

	private SolvaraAES()
	{
		_key = SHA256.HashData(Encoding.UTF8.GetBytes(PASSPHRASE));
		_fixedVector = MD5.HashData(_key);
	}

	/// <summary>
	/// A new random vector, as Base64.
	/// </summary>
	public string GenerateEncryptionVectorString()
	{
		return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
	}

	public string Encrypt(string text)
	{
		return Encrypt(text, _fixedVector);
	}

	public string Encrypt(string text, string vector)
	{
		return Encrypt(text, Convert.FromBase64String(vector));
	}

	public string Decrypt(string cipherText)
	{
		return Decrypt(cipherText, _fixedVector);
	}

	public string Decrypt(string cipherText, string vector)
	{
		return Decrypt(cipherText, Convert.FromBase64String(vector));
	}

	private string Encrypt(string text, byte[] vector)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), vector));
		}
	}

	private string Decrypt(string cipherText, byte[] vector)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipherText), vector));
		}
	}
}
