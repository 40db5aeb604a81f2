/*
 * Computes the digest of a file with MD5, SHA-1 or SHA-256 and returns it as lower-case hex. Each
 * subclass passes a newly created algorithm to the shared GenerateHash, which reads the whole file
 * and then disposes both the algorithm and the stream. The DefaultInstance fields hold no state,
 * so one instance serves every caller.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Torlalor.UpdateManager.ServicesCommon
{
    /// <summary>Lower-case hex of a file's hash.</summary>
    public abstract class HashGenerator
    {
        protected static string GenerateHash(HashAlgorithm algorithm, string fileName)
        {
            // The algorithm passed in is disposed here, so every call needs a new one, as the
            // Create calls give; a reused instance would throw after its first use.
            using (algorithm)
            using (FileStream stream = File.OpenRead(fileName))
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in algorithm.ComputeHash(stream))
                {
                    // "x2" writes two digits per byte, so MD5 gives 32 characters, SHA-1 40 and
                    // SHA-256 64.
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }

    /// <summary>MD5 of a file.</summary>
    public class MD5Generator : HashGenerator
    {
        public static readonly MD5Generator DefaultInstance = new MD5Generator();

        public string GenerateMD5Hash(string fileName)
        {
            return GenerateHash(MD5.Create(), fileName);
        }
    }

    /// <summary>SHA-1 of a file.</summary>
    public class SHA1Generator : HashGenerator
    {
        public static readonly SHA1Generator DefaultInstance = new SHA1Generator();

        public string GenerateSHA1Hash(string fileName)
        {
            return GenerateHash(SHA1.Create(), fileName);
        }
    }

    /// <summary>SHA-256 of a file.</summary>
    public class SHA2Generator : HashGenerator
    {
        public static readonly SHA2Generator DefaultInstance = new SHA2Generator();

        public string GenerateSHA2Hash(string fileName)
        {
            return GenerateHash(SHA256.Create(), fileName);
        }
    }
}
