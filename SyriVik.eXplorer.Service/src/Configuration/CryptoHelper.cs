namespace SyriVik.eXplorer.Configuration
{
  using System;
  using System.Linq;
  using System.Text;
  using System.Security;
  using System.Security.Cryptography;
  using System.IO;

    /// <summary>
    /// Encrypts and decrypts short strings such as the proxy password with AES, using a key derived
    /// from a fixed secret and salt, so the same secret and salt must be used on both sides.
    /// </summary>
    internal static class CryptoHelper
    {
      private static readonly byte[] _salt = Encoding.ASCII.GetBytes("<salt placeholder>");
      private static SecureString _ss = null;
      /// <summary>
      /// Built once on first use and then reused; the characters are appended one at a time because
      /// SecureString has no string constructor.
      /// </summary>
      public static SecureString SS
      {
        get
        {
          if (_ss == null)
          {
            _ss = new SecureString();
            foreach (char c in "<password placeholder>".ToCharArray())
            {
              _ss.AppendChar(c);
            }
          }
          return _ss;
        }
      }

      /// <summary>
      /// Returns an empty string for null or empty input; otherwise returns Base64 of a four-byte
      /// IV length, the IV, then the ciphertext.
      /// </summary>
      public static string EncryptStringAES(string plainText)
      {
        if (string.IsNullOrEmpty(plainText))
          return "";

        string outStr = null;                       // Encrypted string to return
        RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

        try
        {
            // generate the key from the shared secret and the salt
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(new System.Net.NetworkCredential(string.Empty, CryptoHelper.SS).Password, _salt);

            // Create a RijndaelManaged object
            aesAlg = new RijndaelManaged();
            // KeySize is in bits, so the default 256 becomes a 32-byte key taken from the derived
            // bytes.
            aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

            // Create an encryptor to perform the stream transform.
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption.
            using (MemoryStream msEncrypt = new MemoryStream())
            {
              // prepend the IV
              msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
              // The IV is random for each call, so the same text encrypts differently each time
              // and the IV must travel with the data for decryption.
              msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
              // The writer and crypto stream must be disposed before reading the memory stream,
              // because disposing flushes the final padded block.
              using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
              {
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
                aesAlg.Clear();
        }

        // Return the encrypted bytes from the memory stream.
        return outStr;

      }
      /// <summary>
      /// base 64 string of encrypted Text
      /// </summary>
      public static string DecryptStringAES(string cipherText)
      {
          // Null or empty input gives an empty string, matching what EncryptStringAES produces for
          // empty text.
          if (string.IsNullOrEmpty(cipherText))
            return "";

        RijndaelManaged aesAlg = null;              // RijndaelManaged object used to decrypt the data.

        // Declare the string used to hold the decrypted text.
        string plaintext = null;
        try
        {
            // generate the key from the shared secret and the salt
            Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(new System.Net.NetworkCredential(string.Empty, CryptoHelper.SS).Password, _salt);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
            {
              // Create a RijndaelManaged object
              // with the specified key and IV.
              aesAlg = new RijndaelManaged();
              // The key must be derived exactly as in EncryptStringAES, or decryption fails with a
              // padding error.
              aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
              // Get the initialization vector from the encrypted stream
              aesAlg.IV = ReadByteArray(msDecrypt);

              // Create a decryptor to perform the stream transform.
              ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

              using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
              {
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
            aesAlg.Clear();
        }

        return plaintext;

      }

      /// <summary>
      /// Reads a four-byte length prefix and then that many bytes; throws if the stream ends early.
      /// </summary>
      private static byte[] ReadByteArray(Stream s)
      {
        byte[] rawLength = new byte[sizeof(int)];
        if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
          {
              throw new SystemException("Stream did not contain properly formatted byte array");
          }

          // The length is read in the machine's byte order, the same order BitConverter used when
          // writing it.
          byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
          if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
          {
              throw new SystemException("Did not read byte array properly");
          }

          return buffer;
      }
    }
}
