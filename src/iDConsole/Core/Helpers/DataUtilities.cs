/*
 * ConvertToUnsecureString copies a SecureString's characters into a plain string through
 * NetworkCredential. ReadToEnd copies a stream, from its current position, into a new byte array.
 */
using System.IO;
using System.Net;
using System.Security;

namespace iDConsole.Core.Helpers
{
    public static class DataUtilities
    {
        public static string ConvertToUnsecureString(SecureString value) => new NetworkCredential("", value).Password;

        public static byte[] ReadToEnd(Stream stream)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
