/*
 * Converts text to and from Base64 strings of TripleDES ciphertext, using one constant key in ECB
 * mode with PKCS7 padding. Both methods derive the key the same way from the usaHash flag, so a
 * string can only be read back with the same flag it was written with.
 */
using System;
using System.Web;
using System.Security.Cryptography;
using System.Text;

namespace BrateVel
{
        public static class Criptografia
        {
            private const string key = "CHAVE_CRIPTOGRAFIA_AQUI";

            public static string Criptografar(string texto, bool usaHash)
            {
                byte[] keyArray;
                byte[] arrayTexto = UTF8Encoding.UTF8.GetBytes(texto);

                // With usaHash the key is the 16-byte MD5 digest of the constant, which is a valid
                // two-key TripleDES size. Otherwise the raw UTF-8 bytes are used and must be 16 or
                // 24 bytes long.
                if (usaHash)
                {
                    MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    hashmd5.Clear();
                }
                else
                    keyArray = UTF8Encoding.UTF8.GetBytes(key);

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateEncryptor();

                // PKCS7 pads to whole 8-byte blocks: a 5-byte text gives 8 bytes (12 Base64
                // characters), and an 8-byte text gives 16 bytes (24 characters).
                byte[] arrayResultado = cTransform.TransformFinalBlock(arrayTexto, 0, arrayTexto.Length);
                tdes.Clear();
                string resultado = Convert.ToBase64String(arrayResultado, 0, arrayResultado.Length);

                return resultado;
            }

            public static string Descriptografar(string texto, bool usaHash)
            {
                byte[] keyArray;
                // An input that is not valid Base64 throws FormatException here, before any key
                // work.
                byte[] arrayTexto = Convert.FromBase64String(texto);

                if (usaHash)
                {
                    MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                    keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    hashmd5.Clear();
                }
                else
                {
                    keyArray = UTF8Encoding.UTF8.GetBytes(key);
                }

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                byte[] arrayResultado = cTransform.TransformFinalBlock(arrayTexto, 0, arrayTexto.Length);
                tdes.Clear();

                return UTF8Encoding.UTF8.GetString(arrayResultado);
            }
        }
}
