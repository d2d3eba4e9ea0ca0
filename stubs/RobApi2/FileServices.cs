/*
 * Stand-in for the RobApi2 file service domain: files of the controller's $home, which is the
 * local folder named by ROBOT_HOME (see ControllerHost).
 */
using System.IO;
using System.Threading.Tasks;

namespace ABB.Robotics.RobApi2.Paint.FileServices
{
    public class FileServiceDomain
    {
        private readonly RobApi2Connection _connection;

        internal FileServiceDomain(RobApi2Connection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file.
        /// </summary>
        public Task<FsFile> GetFileAsync(string path)
        {
            _ = _connection.Host;
            string localPath = Communication.ControllerHost.LocalPath(path);
            if (!File.Exists(localPath))
            {
                throw new FileNotFoundException($"File not found on controller: {path}", path);
            }
            return Task.FromResult(new FsFile(localPath));
        }
    }

    public class FsFile
    {
        private readonly string _localPath;

        internal FsFile(string localPath)
        {
            _localPath = localPath;
            Name = System.IO.Path.GetFileName(localPath);
        }

        public string Name { get; }

        public Task<string> ContentReadAsStringAsync()
        {
            return File.ReadAllTextAsync(_localPath);
        }
    }
}
