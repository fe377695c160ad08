// Stand-in for the product's string decryption, which hides its licence and file passwords.
// It decodes nothing and always refuses, so the licence checks and encrypted files stay closed here.
using System;

namespace Alligator
{
    public static class Encryption
    {
        public static string SimpleDecrypt(string cipherText, byte[] key, byte[] iv, int mode)
        {
            throw new NotSupportedException("Encryption stand-in: decoding is not available.");
        }
    }
}
