using System;
using System.Security.Cryptography;
using System.Text;

namespace VELLERO.CommunicationGrid.Share.Logic
{
  /// <summary>
  /// Reversible encryption of user names and passwords for the configuration files.</summary>
  public class Encryption
  {
    private static readonly byte[] bKey = Encoding.ASCII.GetBytes("VELLERO.CommunicationGrid.Share!");
    private static readonly byte[] bIV = Encoding.ASCII.GetBytes("CommunicationGrd");

    /// <summary>
    /// Encrypts a clear text.</summary>
    /// <returns>
    /// The encrypted text in Base64.</returns>
    public string Encrypt(string text)
    {
      using (Aes objAes = Aes.Create())
      {
        objAes.Key = bKey;
        return Convert.ToBase64String(objAes.EncryptCbc(Encoding.UTF8.GetBytes(text), bIV));
      }
    }

    /// <summary>
    /// Decrypts a text made by <c>Encrypt</c>; throws for any other text.</summary>
    /// <returns>
    /// The clear text.</returns>
    public string Decrypt(string text)
    {
      using (Aes objAes = Aes.Create())
      {
        objAes.Key = bKey;
        return new UTF8Encoding(false, true).GetString(objAes.DecryptCbc(Convert.FromBase64String(text), bIV));
      }
    }
  } // end class Encryption
} // end Logic
