using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace TelreVo {
    /// <summary>
    /// Symmetric encryption of CSV text to base64, using the runtime's default SymmetricAlgorithm.
    /// Key and IV come from the constants below. Because the IV is fixed, equal input always
    /// produces equal output.
    /// </summary>
    public class Encryption {

        public const string CSVSecret = @"CSV_SECRET_PLACEHOLDER__";
        public const string RIJNSecret = @"RIJN_SECRET_PH__";

        public static string EncryptCSV(string csvstring)
        {
            // First we need to turn the input string into a byte array.
            byte[] csvbytes = System.Text.Encoding.UTF8.GetBytes(csvstring);

            // Then, we need to turn the password into Key and IV
            SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create();
            MemoryStream ms = new MemoryStream();

            // Create an encryptor to perform the stream transform.
            byte[] bytesSalt = System.Text.Encoding.ASCII.GetBytes(RIJNSecret);
            // CSVSecret's ASCII bytes are the key and RIJNSecret's are the IV. Their lengths must
            // be sizes the default algorithm accepts, or CreateEncryptor throws.
            byte[] bytesPass = System.Text.Encoding.ASCII.GetBytes(CSVSecret);
            CryptoStream encStream = new CryptoStream(ms, 
                                        algorithm.CreateEncryptor(bytesPass, bytesSalt), 
                                        CryptoStreamMode.Write);

            // Write the encrypted data to the stream.
            encStream.Write(csvbytes, 0, csvbytes.Length);
            // Close flushes the final padded block into ms. Reading ms before this would miss it.
            encStream.Close();

            // ToArray still works after the CryptoStream has closed the memory stream.
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Mirror of EncryptCSV. It needs the same default algorithm, key and IV. Input that is not
        /// base64 throws FormatException. A wrong key or corrupted data is reported when the stream
        /// closes, as the padding check fails.
        /// </summary>
        public static string DecryptCSV(string encryptedcsv)
        {
            // First we need to turn the input string into a byte array.
            byte[] encryptedbytes = Convert.FromBase64String(encryptedcsv);

            // We are now going to create an instance of the 
            // memory Stream object for decryption
            MemoryStream ms = new MemoryStream();

            // Then, we need to turn the password into Key and IV
            SymmetricAlgorithm algorithm = SymmetricAlgorithm.Create();

            // Create a decryptor to perform the stream transform.
            byte[] bytesSalt = System.Text.Encoding.ASCII.GetBytes(RIJNSecret);
            // The key and IV must be the same bytes EncryptCSV used.
            byte[] bytesPass = System.Text.Encoding.ASCII.GetBytes(CSVSecret);
            CryptoStream decStream = new CryptoStream(ms, 
                                            algorithm.CreateDecryptor(bytesPass, bytesSalt), 
                                            CryptoStreamMode.Write);

            // Write the decrypted data to the stream.
            decStream.Write(encryptedbytes, 0, encryptedbytes.Length);
            decStream.Close();

            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }
  }
}
