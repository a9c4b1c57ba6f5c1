using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TeldaTec.Repositories.SigningConfig
{
    public interface IPersistedStorage
    {
        /// <summary>
        /// The contents of the files in a folder of the storage; none when the folder is missing.
        /// </summary>
        IEnumerable<byte[]> ReadAll(string folder);
    }

    /// <summary>
    /// Storage in folders under a root path.
    /// </summary>
    class FileSystemPersistedStorage : IPersistedStorage
    {
        private readonly string _rootPath;

        internal FileSystemPersistedStorage(string rootPath)
        {
            _rootPath = rootPath;
        }

        public IEnumerable<byte[]> ReadAll(string folder)
        {
            var path = Path.Combine(_rootPath, folder);
            if (!Directory.Exists(path))
                return Enumerable.Empty<byte[]>();
            return Directory.GetFiles(path).OrderBy(f => f).Select(File.ReadAllBytes).ToList();
        }
    }
}
