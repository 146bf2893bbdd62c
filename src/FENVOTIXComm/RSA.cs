namespace RemotePLC.FENVOTIXComm
{
    public static class Globals
    {
        // The key of the key exchange, before a common key is agreed.
        public static readonly byte[] PublicKeyZero = new byte[16];
    }

    /// <summary>
    /// The session's cryptography: a textbook RSA key pair with a 32-bit modulus, through which
    /// the PLC sends the 16-byte common key, and a stream cipher over whole packets.
    /// </summary>
    public static class RSA
    {
        private static readonly uint[] PublicExponents = { 3, 5, 7, 11, 13 };

        /// <summary>
        /// A new key pair: N = p*q of two 16-bit primes, so any 16-bit key word is below N.
        /// </summary>
        public static (bool, uint, uint, uint) RSA_get_Key()
        {
            try
            {
                while (true)
                {
                    uint p = RandomPrime();
                    uint q = RandomPrime();
                    if (p == q)
                    {
                        continue;
                    }
                    ulong phi = (ulong)(p - 1) * (q - 1);
                    foreach (uint e in PublicExponents)
                    {
                        long d = ModInverse(e, (long)phi);
                        if (d > 0)
                        {
                            return (true, p * q, e, (uint)d);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return (false, 0, 0, 0);
            }
        }

        /// <summary>
        /// c^d mod N. With the public exponent in place of d it encrypts.
        /// </summary>
        public static uint RSA_Decrypt(uint c, uint d, uint N)
        {
            ulong result = 1;
            ulong b = c % N;
            while (d > 0)
            {
                if ((d & 1) != 0)
                {
                    result = result * b % N;
                }
                b = b * b % N;
                d >>= 1;
            }
            return (uint)result;
        }

        /// <summary>
        /// XORs buf[0..len) with a keystream made from the key (RC4), so applying it twice gives
        /// back the input: it both encrypts and decrypts.
        /// </summary>
        public static void EncData(ref byte[] buf, int len, byte[] key)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                s[i] = (byte)i;
            }
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                (s[i], s[j]) = (s[j], s[i]);
            }
            for (int n = 0, i = 0, j = 0; n < len; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                (s[i], s[j]) = (s[j], s[i]);
                buf[n] ^= s[(s[i] + s[j]) & 0xFF];
            }
        }

        private static uint RandomPrime()
        {
            while (true)
            {
                uint n = (uint)Random.Shared.Next(0x8000, 0x10000) | 1;
                bool prime = true;
                for (uint f = 3; f * f <= n; f += 2)
                {
                    if (n % f == 0)
                    {
                        prime = false;
                        break;
                    }
                }
                if (prime)
                {
                    return n;
                }
            }
        }

        // The inverse of a mod m, or 0 when there is none.
        private static long ModInverse(long a, long m)
        {
            long t = 0, newT = 1, r = m, newR = a;
            while (newR != 0)
            {
                long q = r / newR;
                (t, newT) = (newT, t - q * newT);
                (r, newR) = (newR, r - q * newR);
            }
            if (r != 1)
            {
                return 0;
            }
            return t < 0 ? t + m : t;
        }
    }
}
