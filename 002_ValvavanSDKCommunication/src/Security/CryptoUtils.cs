using System.Security.Cryptography;

namespace Valvavan.SDK.Communication.Security
{
    public static class CryptoUtils
    {
        public static byte[] GetPbkdf2Bytes(string password, byte[] salt,
                                            int iterations = 100000, int outputBytes = 32)
        {
            var pbkdf2 = new Rfc2898DeriveBytes(password, salt) { IterationCount = iterations };
            return pbkdf2.GetBytes(outputBytes);
        }

        public static byte[] GetPbkdf2Bytes(byte[] password, byte[] salt,
                                            int iterations = 100000, int outputBytes = 32)
        {
            var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations);
            return pbkdf2.GetBytes(outputBytes);
        }

        public static byte[] CreateRandomBuf(int size)
        {
            byte[] key = new byte[size];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(key);
            return key;
        }

        public static byte[] CreateRandomSalt(int size)
        {
            byte[] key = new byte[size];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetNonZeroBytes(key);
            return key;
        }

        /// <summary>
        /// Reads a sequence of bytes from the current CryptoStream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="cryptoStream">Some crypto.</param>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count – 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        public static int ReadAllBytes(this CryptoStream cryptoStream, byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;
            while (bytesRead < count)
            {
                int bytesLeft = count - bytesRead;
                int read = cryptoStream.Read(buffer, (offset + bytesRead), bytesLeft);
                if (read <= 0)
                    return read;
                bytesRead += read;
            }
            return bytesRead;
        }
    }
}
