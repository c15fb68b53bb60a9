/*
 * Builds a license verification code by AES-encrypting the product id, application name and
 * machine name with a fixed static key and IV. Because the output depends only on those inputs,
 * VerifyResult in LicenseServiceClient recomputes it and compares it byte for byte with the code
 * the server returns.
 */
using System.IO;
using System.Security.Cryptography;

namespace Rendario.Applications.Licensing {
    class Encryption {
        static readonly byte [] Key = { 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 ,
                                      0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 };
        static readonly byte [] Vector = { 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 , 0x00 };

        public static byte [] Encrypt(string productId, string applicationName, string machineName) {
            // The fields are joined with slashes, so "A", "B", "C" is encrypted as "A/B/C".
            var       encSource = productId + "/" + applicationName + "/" + machineName;

            byte[]    encrypted;
            using (var myRijndael = new AesCryptoServiceProvider()) {
                ICryptoTransform encryptor = myRijndael.CreateEncryptor(Key, Vector);
                using (var msEncrypt = new MemoryStream()) {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                        using (var swEncrypt = new StreamWriter(csEncrypt)) {
                            swEncrypt.Write(encSource);
                        }
                        // The array is read only after the writer is disposed, which closes the
                        // CryptoStream and writes the final padded block. Reading it earlier would
                        // miss that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }
    }
}
