using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Data_Helper
{
    public class Crypt
    {
        public static byte[] Encrypt(byte[] data, string password)
        {
            SymmetricAlgorithm algorithm = Rijndael.Create();
            ICryptoTransform ct = algorithm.CreateEncryptor((new PasswordDeriveBytes(password, null)).GetBytes(16), new byte[16]);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();
            return ms.ToArray();
        }

        public static string Encrypt(string data, string password)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(data), password));
        }

        public static byte[] Decrypt(byte[] data, string password)
        {
            CryptoStream cs = InternalDecrypt(data, password);
            MemoryStream ms = new MemoryStream();
            cs.CopyTo(ms);
            return ms.ToArray();
        }

        public static string Decrypt(string data, string password)
        {
            CryptoStream cs = InternalDecrypt(Convert.FromBase64String(data), password);
            StreamReader sr = new StreamReader(cs);
            return sr.ReadToEnd();                
        }

        private static CryptoStream InternalDecrypt(byte[] data, string password)
        {
            SymmetricAlgorithm algorithm = Rijndael.Create();
            ICryptoTransform ct = algorithm.CreateDecryptor((new PasswordDeriveBytes(password, null)).GetBytes(16), new byte[16]);
            MemoryStream ms = new MemoryStream(data);
            return new CryptoStream(ms, ct, CryptoStreamMode.Read);
        }
    }
}
