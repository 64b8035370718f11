/*
 * Protects strings in two unrelated ways, and a value protected by one cannot be read back by the
 * other. Encrypt and Decrypt use Windows DPAPI (ProtectedData) for the current user with
 * caller-supplied entropy, and return Base64. EncryptStringAES and DecryptStringAES derive an AES
 * key with PBKDF2 from the text in SS and from Salt. Their Base64 payload is framed as a 4-byte IV
 * length, then the IV, then the ciphertext. ReadByteArray parses that frame when decrypting.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Explorer.Jam.Service
{

  internal static class CryptoUtils
  {
    internal static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

    public static string Encrypt(string entropy, string value)
    {
      // Null or whitespace input returns null instead of throwing, so a null value round-trips as
      // null.
      if (string.IsNullOrWhiteSpace(entropy) || string.IsNullOrWhiteSpace(value))
      {
        return null;
      }

      var valueBytes = Encoding.UTF8.GetBytes(value);
      var entropyBytes = Encoding.UTF8.GetBytes(entropy);
      // CurrentUser scope means only the same Windows account can unprotect the result, and
      // Decrypt must pass identical entropy.
      return Convert.ToBase64String(ProtectedData.Protect(valueBytes, entropyBytes, DataProtectionScope.CurrentUser));
    }

    public static string Decrypt(string entropy, string encryptedValue)
    {
      if (string.IsNullOrWhiteSpace(entropy) || string.IsNullOrWhiteSpace(encryptedValue))
      {
        return null;
      }

      // Malformed Base64 throws FormatException here, and Unprotect throws CryptographicException
      // when the entropy or user differs.
      var encryptedValueBytes = Convert.FromBase64String(encryptedValue);
      var entropyBytes = Encoding.UTF8.GetBytes(entropy);
      var decrypted = ProtectedData.Unprotect(encryptedValueBytes, entropyBytes, DataProtectionScope.CurrentUser);
      return Encoding.UTF8.GetString(decrypted);
    }

    /// <summary>
    /// Builds a new SecureString on every access, so each caller gets its own instance.
    /// </summary>
    internal static SecureString SS
    {
      get
      {
        var ss = new SecureString();
        foreach (char c in "PASSWORD_PLACEHOLDER".ToCharArray())
        {
          ss.AppendChar(c);
        }
        return ss;
      }
    }

    internal static string EncryptStringAES(string plainText)
    {
      // Unlike Encrypt, null or empty input gives an empty string, not null.
      if (string.IsNullOrEmpty(plainText))
      {
        return string.Empty;
      }

      string outStr = null;                       // Encrypted string to return
      RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

      try
      {
        // generate the key from the shared secret and the salt
        var key = new Rfc2898DeriveBytes(new System.Net.NetworkCredential(string.Empty, SS).Password, Salt);

        // Create a RijndaelManaged object
        aesAlg = new RijndaelManaged();
        // RijndaelManaged defaults to a 256-bit key, so this takes 32 derived bytes. The IV is
        // randomly generated on first access, so repeated calls with the same text give different
        // output. For example, "hello" is 5 UTF-8 bytes, padded to one 16-byte block; 4 + 16 + 16
        // = 36 bytes becomes 48 Base64 characters.
        aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

        // Create an encryptor to perform the stream transform.
        ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

        // Create the streams used for encryption.
        using (MemoryStream msEncrypt = new MemoryStream())
        {
          // prepend the IV
          msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
          // The length prefix uses BitConverter's machine byte order, and ReadByteArray reads it
          // back the same way.
          msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);

          using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
          {
            // Disposing the writer flushes the CryptoStream, which writes the final padded block;
            // ToArray must come after this. ToArray still works on the MemoryStream once it is
            // closed.
            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
            {
              //Write all data to the stream.
              swEncrypt.Write(plainText);
            }
          }

          outStr = Convert.ToBase64String(msEncrypt.ToArray());
        }
      }
      finally
      {
        // Clear the RijndaelManaged object.
        if (aesAlg != null)
        {
          // Clearing in finally releases the key material even when encryption throws.
          aesAlg.Clear();
        }
      }

      // Return the encrypted bytes from the memory stream.
      return outStr;
    }

    /// <summary>
    /// PBKDF2 is deterministic, so the same SS and Salt reproduce the key used by EncryptStringAES.
    /// </summary>
    internal static string DecryptStringAES(string cipherText)
    {
      if (string.IsNullOrEmpty(cipherText))
      {
        return string.Empty;
      }

      RijndaelManaged aesAlg = null;              // RijndaelManaged object used to decrypt the data.
      string plaintext = null;                    // Decrypted text to return

      try
      {
        // generate the key from the shared secret and the salt
        var key = new Rfc2898DeriveBytes(new System.Net.NetworkCredential(string.Empty, SS).Password, Salt);

        // Declare the streams used to decrypt to an in memory array of bytes.
        using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
        {
          // Create a RijndaelManaged object
          // with the specified key and IV.
          aesAlg = new RijndaelManaged();
          aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
          // Reading the prefix and IV advances msDecrypt, so the CryptoStream sees only the
          // ciphertext that follows.
          aesAlg.IV = ReadByteArray(msDecrypt);

          // Create a decrytor to perform the stream transform.
          ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

          // Create the streams used for decryption.
          using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
          {
            // StreamReader defaults to UTF-8, matching the StreamWriter used for encryption.
            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
            {
              // Read the decrypted bytes from the decrypting stream
              // and place them in a string.
              plaintext = srDecrypt.ReadToEnd();
            }
          }
        }
      }
      finally
      {
        // Clear the RijndaelManaged object.
        if (aesAlg != null)
        {
          aesAlg.Clear();
        }
      }

      return plaintext;
    }

    internal static byte[] ReadByteArray(Stream s)
    {
      byte[] rawLength = new byte[sizeof(int)];
      // The payload must begin with a 4-byte length and contain at least that many bytes after it;
      // otherwise a SystemException is thrown.
      if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
      {
        throw new SystemException("Stream did not contain properly formatted byte array");
      }

      byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
      if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
      {
        throw new SystemException("Did not read byte array properly");
      }

      return buffer;
    }
  }
}
