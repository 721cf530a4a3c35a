// Stand-in for the System.Net.FtpClient package, which no registry here serves:
// only the members that DataProvider calls, handing the work on to FluentFTP.
using System.IO;
using System.Linq;

namespace System.Net.FtpClient
{
    /// <summary>
    /// Only Binary is defined in this stub, whereas the real package also defines ASCII.
    /// </summary>
    public enum FtpDataType
    {
        Binary
    }

    public class FtpListItem
    { }

    public class FtpClient : IDisposable
    {
        private readonly FluentFTP.FtpClient Client = new FluentFTP.FtpClient();

        public string Host { get => Client.Host; set => Client.Host = value; }
        public int Port { get => Client.Port; set => Client.Port = value; }
        public NetworkCredential Credentials { get => Client.Credentials; set => Client.Credentials = value; }

        public void Connect()
        {
            Client.Connect();
        }

        public void Disconnect()
        {
            Client.Disconnect();
        }

        public void DeleteFile(string Path)
        {
            Client.DeleteFile(Path);
        }

        public bool FileExists(string Path)
        {
            return Client.FileExists(Path);
        }

        public bool DirectoryExists(string Path)
        {
            return Client.DirectoryExists(Path);
        }

        public void CreateDirectory(string Path, bool Force)
        {
            Client.CreateDirectory(Path, Force);
        }

        public Stream OpenRead(string Path, FtpDataType Type)
        {
            return Client.OpenRead(Path, Enum.Parse<FluentFTP.FtpDataType>(Type.ToString()));
        }

        public Stream OpenWrite(string Path, FtpDataType Type)
        {
            return Client.OpenWrite(Path, Enum.Parse<FluentFTP.FtpDataType>(Type.ToString()));
        }

        public FtpListItem[] GetListing(string Path)
        {
            // Each item is empty in this stub, unlike the real FtpListItem, which carries Name,
            // FullName, Type and Size, so only the count of a listing is meaningful.
            return Client.GetListing(Path).Select(Item => new FtpListItem()).ToArray();
        }

        public void Dispose()
        {
            Client.Dispose();
        }
    }
}
