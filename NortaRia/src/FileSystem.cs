/*
 * Reads a whole file as text in the given encoding, returning null instead of throwing when the
 * path does not exist.
 */
using JalriTra;

namespace NortaRia
{
    public class FileSystem : IFileSystem
    {
        public string ReadAllText(string path, System.Text.Encoding encoding)
        {
            if (!System.IO.File.Exists(path))
                return null;
            return System.IO.File.ReadAllText(path, encoding);
        }
    }
}
