/*
 * Reads, writes, deletes, counts and checks files on an FTP server, an SFTP server or the local
 * disk, choosing the target from a semicolon-separated key=value connection string. Each file
 * operation re-reads the provider through ExtractProvider and dispatches to a matching private
 * helper. The helpers re-read host, port, credentials and base path through ExtractValueForKey,
 * open a fresh client, do one operation and close it, so no connection is kept between calls.
 * Paths are built by joining the base path, an optional subfolder and the file name, with
 * backslashes turned into forward slashes on every remote path. Missing files read back as empty
 * data rather than failing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Globalization;

namespace com.galnotia.sw.core.system.io
{
    public class DataProvider
    {
        /// <summary>
        /// This field is public and mutable, and every setting is computed from it on each access,
        /// so changing it after construction affects the next call. The expected shape is like
        /// "provider=sftp;host=h;port=22;username=u;password=p;path=/data".
        /// </summary>
        public string ConnectionString = string.Empty;

        /// <summary>
        /// Only null, empty or whitespace strings are rejected here. The contents are not parsed
        /// until a property is read, so a malformed string shows up later as empty settings or a
        /// LOCAL fallback.
        /// </summary>
        public DataProvider(string ConnectionString)
        {
            if (string.IsNullOrWhiteSpace(ConnectionString)) throw new ArgumentException("Connection String cannot be null, empty or white space.");

            this.ConnectionString = ConnectionString;
        }

        /// <summary>
        /// This is re-parsed on every read. A missing or unrecognised provider value resolves to
        /// LOCAL rather than throwing.
        /// </summary>
        private ProviderEnum Provider => ExtractProvider();

        /// <summary>
        /// Each setting is looked up afresh and is string.Empty when its key is absent or
        /// malformed. Port stays a string and is only converted by int.Parse in the FTP and SFTP
        /// helpers, which throw FormatException when it is empty.
        /// </summary>
        public string Host => ExtractValueForKey("host");
        public string Port => ExtractValueForKey("port");
        public string Username => ExtractValueForKey("username");
        public string Password => ExtractValueForKey("password");
        public string Path => ExtractValueForKey("path");

        #region Enums
        /// <summary>
        /// ExtractProvider upper-cases the text before parsing, so "ftp", "Sftp" and "local" all
        /// match these names.
        /// </summary>
        private enum ProviderEnum
        {
            FTP,
            SFTP,
            LOCAL
        }
        #endregion

        #region Methods
        /// <summary>
        /// The full base path + subfolder + file name string is handed to the helper as its file
        /// name, so the helper's own Path argument stays empty. The result is true once the delete
        /// call returns; failures surface as exceptions, and false comes only from the default
        /// branch.
        /// </summary>
        public async Task<bool> DeleteAsync(string FileName, string Path = "")
        {
            switch(Provider)
            {
                // Example: base path "/data", subfolder "in" and file "a.txt" give
                // "/data/in/a.txt". On Windows, Combine joins with '\', which Replace turns into
                // '/'.
                case ProviderEnum.FTP: return await Task.Run(() => DeleteFromFtp(System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/")));
                case ProviderEnum.SFTP: return await Task.Run(() => DeleteFromSftp(System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/")));
                case ProviderEnum.LOCAL: return await Task.Run(() => DeleteFromLocal(System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/")));
                default: return false;
            }
        }

        /// <summary>
        /// The byte[] becomes the single element of the helpers' params object[] argument. Because
        /// byte[] is not an object[], C# wraps it rather than spreading it, so Args.Length is 1.
        /// </summary>
        public async Task<bool> WriteAsync(string FileName, byte[] FileData, string Path = "")
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await SaveToFtpAsync(FileName, Path, FileData);
                // The SFTP upload is synchronous, so it is pushed onto the thread pool here.
                case ProviderEnum.SFTP: return await Task.Run(() => SaveToSftp(FileName, Path, FileData));
                case ProviderEnum.LOCAL: return await SaveToLocalAsync(FileName, Path, FileData);
                default: return false;
            }
        }

        /// <summary>
        /// The dispatch matches the byte[] overload. The stream is likewise wrapped as the one
        /// params argument, and each helper tells the two apart by runtime type.
        /// </summary>
        public async Task<bool> WriteAsync(string FileName, Stream FileData, string Path = "")
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await SaveToFtpAsync(FileName, Path, FileData);
                case ProviderEnum.SFTP: return await Task.Run(() => SaveToSftp(FileName, Path, FileData));
                case ProviderEnum.LOCAL: return await SaveToLocalAsync(FileName, Path, FileData);
                default: return false;
            }
        }
        
        /// <summary>
        /// Unlike the write and delete methods, the default branch throws instead of returning a
        /// value. Every helper returns an empty array for a missing file, so callers cannot tell a
        /// missing file from an empty one.
        /// </summary>
        public async Task<byte[]> ReadByteAsync(string FileName, string Path = "")
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await GetBytesFromFtpAsync(FileName, Path);
                case ProviderEnum.SFTP: return await GetBytesFromSftpAsync(FileName, Path);
                case ProviderEnum.LOCAL: return await GetBytesFromLocalAsync(FileName, Path);
                default: throw new NotImplementedException("Specified provider not implemented.");
            }
        }

        /// <summary>
        /// The returned stream is a MemoryStream rewound to position 0 and owned by the caller, who
        /// should dispose it. A missing file gives an empty one.
        /// </summary>
        public async Task<Stream> ReadStreamAsync(string FileName, string Path = "")
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await GetStreamFromFtpAsync(FileName, Path);
                case ProviderEnum.SFTP: return await GetStreamFromSftpAsync(FileName, Path);
                case ProviderEnum.LOCAL: return await GetStreamFromLocalAsync(FileName, Path);
                default: throw new NotImplementedException("Specified provider not implemented.");
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Connects with the configured host, port and credentials, deletes the file, then
        /// disconnects. The using block disposes the client even if a step throws, and only a
        /// normal return reaches true.
        /// </summary>
        private bool DeleteFromFtp(string FileName, string Path = "")
        {
            string FtpHost = Host;
            string FtpPort = Port;
            string FtpUsername = Username;
            string FtpPassword = Password;

            using (System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                // Path defaults to empty, so the combined string received from DeleteAsync is used
                // as is, apart from the separator change.
                FtpClient.DeleteFile(System.IO.Path.Combine(Path, FileName).Replace("\\", "/"));

                FtpClient.Disconnect();
            }

            return true;
        }

        private bool DeleteFromSftp(string FileName, string Path = "")
        {
            string SftpHost = Host;
            string SftpPort = Port;
            string SftpUsername = Username;
            string SftpPassword = Password;

            // The SSH.NET client takes host, port and credentials in its constructor; Connect then
            // opens the session.
            using(Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
            {
                SftpClient.Connect();

                SftpClient.Delete(System.IO.Path.Combine(Path, FileName).Replace("\\", "/"));
                
                SftpClient.Disconnect();
            }

            return true;
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so a missing file also returns true.
        /// </summary>
        private bool DeleteFromLocal(string FileName, string Path = "")
        {
            File.Delete(System.IO.Path.Combine(Path, FileName));

            return true;
        }

        /// <summary>
        /// Combine with a single argument returns the path unchanged (and throws on null), so only
        /// the separator replacement applies. The helper then prefixes the configured base path,
        /// and what gets counted differs by provider.
        /// </summary>
        public async Task<int> FilesCountAsync(string Path)
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await Task.Run(() => FilesCountFromFtp(System.IO.Path.Combine(Path).Replace("\\", "/")));
                case ProviderEnum.SFTP: return await Task.Run(() => FilesCountFromSftp(System.IO.Path.Combine(Path).Replace("\\", "/")));
                case ProviderEnum.LOCAL: return await Task.Run(() => FilesCountFromLocal(System.IO.Path.Combine(Path).Replace("\\", "/")));
                default: return 0;
            }
        }

        /// <summary>
        /// As in FilesCountAsync, the relative path is joined to the base path inside each helper.
        /// </summary>
        public async Task<bool> DirectoryExistsAsync(string Path)
        {
            switch(Provider)
            {
                case ProviderEnum.FTP: return await Task.Run(() => DirectoryExistsFromFtp(System.IO.Path.Combine(Path).Replace("\\", "/")));
                case ProviderEnum.SFTP: return await Task.Run(() => DirectoryExistsFromSftp(System.IO.Path.Combine(Path).Replace("\\", "/")));
                case ProviderEnum.LOCAL: return await Task.Run(() => DirectoryExistsFromLocal(System.IO.Path.Combine(Path).Replace("\\", "/")));
                default: return false;
            }
        }

        /// <summary>
        /// Serves as the FTP writer for both WriteAsync overloads. It connects and creates the
        /// target folder when it is missing; the second CreateDirectory argument makes this
        /// recursive. The folder is created before Args is validated.
        /// </summary>
        private async Task<bool> SaveToFtpAsync(string FileName, string Path = "", params object[] Args)
        {
            string FtpHost = Host;
            string FtpPort = Port;
            // This is the full remote file path; the folder alone, without FileName, is recomputed
            // below for the existence check.
            string FtpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
            string FtpUsername = Username;
            string FtpPassword = Password;

            using (System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                if (!FtpClient.DirectoryExists(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/"))) FtpClient.CreateDirectory(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/"), true);

                if (Args.Length != 1) throw new ArgumentException($"Invalid amount of arguments passed. Allowed: 1, Passed: { Args.Length }");

                // IsSubclassOf is true for any concrete stream type such as MemoryStream or
                // FileStream, while byte[] is matched by exact type. Any other type throws.
                if (Args[0].GetType().IsSubclassOf(typeof(Stream)))
                {
                    #pragma warning disable CA1416 // Validate platform compatibility
                    Stream DataStream = Args[0] as Stream;

                    using (Stream WriteStream = FtpClient.OpenWrite(FtpPath, System.Net.FtpClient.FtpDataType.Binary))
                    {
                        // Rewinding first uploads the whole stream even if the caller left it at
                        // the end, e.g. right after writing to a MemoryStream. A non-seekable
                        // stream throws here.
                        DataStream.Seek(0, SeekOrigin.Begin);
                        await DataStream.CopyToAsync(WriteStream);
                        // Flushing inside the using block pushes buffered data out before the
                        // write stream is disposed.
                        await WriteStream.FlushAsync();
                    }
                    #pragma warning restore CA1416 // Validate platform compatibility
                }
                else if (Args[0].GetType() == typeof(byte[]))
                {
                    byte[] dataBytes = Args[0] as byte[];
                    using (Stream WriteStream = FtpClient.OpenWrite(FtpPath, System.Net.FtpClient.FtpDataType.Binary))
                    {
                        await WriteStream.WriteAsync(dataBytes, 0, dataBytes.Length);
                    }
                }
                else throw new ArgumentException("Invalid data type passed to ftp provider. Only Stream and Byte[] is allowed.");
            }

            return true;
        }

        /// <summary>
        /// Works as the synchronous SFTP counterpart of SaveToFtpAsync. A missing folder is created
        /// through a separate SSH session running mkdir -p, which also creates intermediate
        /// folders, reusing the same host, port and credentials.
        /// </summary>
        private bool SaveToSftp(string FileName, string Path = "", params object[] Args)
        {
            string SftpHost = Host;
            string SftpPort = Port;
            string SftpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
            string SftpUsername = Username;
            string SftpPassword = Password;

            using(Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
            {
                SftpClient.Connect();

                if (!SftpClient.Exists(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/")))
                {
                    using(Renci.SshNet.SshClient SshClient = new Renci.SshNet.SshClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
                    {
                        SshClient.Connect();

                        // The path is wrapped in single quotes for the remote shell, and each
                        // embedded quote becomes '\'' (close, escaped quote, reopen). So a folder
                        // named a'b is sent as 'a'\''b'.
                        SshClient.RunCommand($"mkdir -p '{ System.IO.Path.Combine(this.Path, Path).Replace("\\", "/").Replace("'", "'\\''") }'");

                        SshClient.Disconnect();
                    }
                }

                if (Args.Length != 1) throw new ArgumentException($"Invalid amount of arguments passed. Allowed: 1, Passed: { Args.Length }");

                if (Args[0].GetType().IsSubclassOf(typeof(Stream)))
                {
                    Stream Stream = Args[0] as Stream;

                    // Unlike in the FTP writer, the stream is not rewound before upload.
                    SftpClient.UploadFile(Stream, SftpPath);
                }
                else if (Args[0].GetType() == typeof(byte[]))
                {
                    byte[] bytes = Args[0] as byte[];

                    // Wrapping the array in a MemoryStream lets the same stream-based upload call
                    // serve both input types. The stream is disposed once the upload returns.
                    MemoryStream Stream = new MemoryStream(bytes);

                    SftpClient.UploadFile(Stream, SftpPath);

                    Stream.Dispose();
                }
                else throw new ArgumentException("Invalid data type passed to Sftp provider. Only Stream and Byte[] is allowed.");
            }

            return true;
        }

        /// <summary>
        /// Creates the folder if needed, then opens the file with FileMode.Create, which replaces
        /// any existing file, and FileShare.None, which blocks other handles during the write. The
        /// file is opened before Args is checked, so an existing file is already truncated when an
        /// invalid argument throws.
        /// </summary>
        private async Task<bool> SaveToLocalAsync(string FileName, string Path = "", params object[] Args)
        {
            string LocalPath = System.IO.Path.Combine(this.Path, Path, FileName);
            if (!Directory.Exists(System.IO.Path.Combine(this.Path, Path))) Directory.CreateDirectory(System.IO.Path.Combine(this.Path, Path));

            using(FileStream FileStream = new FileStream(LocalPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                if (Args.Length != 1) throw new ArgumentException($"Invalid amount of arguments passed. Allowed: 1, Passed: { Args.Length }");

                if (Args[0].GetType().IsSubclassOf(typeof(Stream)))
                {
                    Stream DataStream = Args[0] as Stream;

                    // The stream is copied from its current position, without the rewind the FTP
                    // writer does.
                    await DataStream.CopyToAsync(FileStream);
                    await FileStream.FlushAsync();

                    FileStream.Close();
                }
                else if (Args[0].GetType() == typeof(byte[]))
                {
                    byte[] dataBytes = Args[0] as byte[];
                    await FileStream.WriteAsync(dataBytes, 0, dataBytes.Length);

                    FileStream.Close();
                }
                else throw new ArgumentException("Invalid data type passed to local provider. Only Stream and Byte[] is allowed.");
            }

            return true;
        }

        /// <summary>
        /// Connects and returns an empty array if the file is absent. Otherwise it reads the whole
        /// file into a buffer sized from the read stream's reported Length.
        /// </summary>
        private async Task<byte[]> GetBytesFromFtpAsync(string FileName, string Path = "")
        {
            string FtpHost = Host;
            string FtpPort = Port;
            string FtpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
            string FtpUsername = Username;
            string FtpPassword = Password;

            using(System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                if (!FtpClient.FileExists(FtpPath)) return new byte[] { };

                using(Stream ReadStream = FtpClient.OpenRead(FtpPath, System.Net.FtpClient.FtpDataType.Binary))
                {
                    byte[] Buffer = new byte[ReadStream.Length];
                    // One ReadAsync may return fewer bytes than asked, so the loop reads until the
                    // buffer is full or a read returns 0. For a 10-byte file, a first read of 6
                    // sets Offset to 6 and the next asks for the remaining 4.
                    int Offset = 0;
                    int Read;

                    while (Offset < Buffer.Length && (Read = await ReadStream.ReadAsync(Buffer, Offset, Buffer.Length - Offset)) > 0) Offset += Read;

                    ReadStream.Close();

                    return Buffer;
                }
            }
        }

        /// <summary>
        /// The remote file is copied into a new MemoryStream, which is rewound for the caller. The
        /// FTP stream is closed before returning, so the result does not depend on the connection.
        /// </summary>
        private async Task<Stream> GetStreamFromFtpAsync(string FileName, string Path = "")
        {
            string FtpHost = Host;
            string FtpPort = Port;
            string FtpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
            string FtpUsername = Username;
            string FtpPassword = Password;

            MemoryStream ReturnStream = new MemoryStream();

            using(System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                if (!FtpClient.FileExists(FtpPath)) return ReturnStream;

                using(Stream ReadStream = FtpClient.OpenRead(FtpPath, System.Net.FtpClient.FtpDataType.Binary))
                {
                    await ReadStream.CopyToAsync(ReturnStream);
                    ReturnStream.Seek(0, SeekOrigin.Begin);

                    ReadStream.Close();

                    return ReturnStream;
                }
            }
        }

        /// <summary>
        /// The synchronous SSH.NET download runs on the thread pool. The MemoryStream collects the
        /// download and ToArray copies out its contents; when the path is absent it is still empty,
        /// giving a zero-length array.
        /// </summary>
        private async Task<byte[]> GetBytesFromSftpAsync(string FileName, string Path = "")
        {
            return await Task.Run(() =>
            {
                string SftpHost = Host;
                string SftpPort = Port;
                string SftpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
                string SftpUsername = Username;
                string SftpPassword = Password;

                MemoryStream Stream = new MemoryStream();

                using (Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
                {
                    SftpClient.Connect();

                    //  Return empty bytes array if the path does not exist.
                    if (!SftpClient.Exists(SftpPath)) return Stream.ToArray();

                    SftpClient.DownloadFile(SftpPath, Stream);

                    SftpClient.Disconnect();

                    return Stream.ToArray();
                }
            });
        }

        /// <summary>
        /// Works like GetBytesFromSftpAsync, but hands back the MemoryStream itself; the caller
        /// owns it.
        /// </summary>
        private async Task<Stream> GetStreamFromSftpAsync(string FileName, string Path = "")
        {
            return await Task.Run(() =>
            {
                string SftpHost = Host;
                string SftpPort = Port;
                string SftpPath = System.IO.Path.Combine(this.Path, Path, FileName).Replace("\\", "/");
                string SftpUsername = Username;
                string SftpPassword = Password;

                MemoryStream Stream = new MemoryStream();

                using (Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
                {
                    SftpClient.Connect();

                    //  Return empty stream if the path does not exist.
                    if (!SftpClient.Exists(SftpPath)) return Stream;

                    SftpClient.DownloadFile(SftpPath, Stream);
                    // DownloadFile leaves the position at the end of the written data, so without
                    // this rewind the caller would read nothing.
                    Stream.Seek(0, SeekOrigin.Begin);

                    SftpClient.Disconnect();

                    return Stream;
                }
            });
        }

        /// <summary>
        /// Returns an empty array when the file is missing. Otherwise it opens the file read-only
        /// with FileShare.Read, which allows other readers but no writers meanwhile, and reads into
        /// a buffer sized to the file length.
        /// </summary>
        private async Task<byte[]> GetBytesFromLocalAsync(string FileName, string Path = "")
        {
            string LocalPath = System.IO.Path.Combine(this.Path, Path, FileName);

            if (!new FileInfo(LocalPath).Exists) return new byte[] { };

            using (FileStream FileStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                byte[] Buffer = new byte[FileStream.Length];

                await FileStream.ReadAsync(Buffer, 0, Buffer.Length);

                FileStream.Close();

                return Buffer;
            }
        }

        /// <summary>
        /// The local file is copied fully into memory and the copy rewound, so the file handle is
        /// released before the caller sees the data.
        /// </summary>
        private async Task<Stream> GetStreamFromLocalAsync(string FileName, string Path = "")
        {
            string LocalPath = System.IO.Path.Combine(this.Path, Path, FileName);

            MemoryStream ReturnStream = new MemoryStream();

            if (!new FileInfo(LocalPath).Exists) return ReturnStream;

            using (FileStream FileStream = new FileStream(LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                await FileStream.CopyToAsync(ReturnStream);
                ReturnStream.Seek(0, SeekOrigin.Begin);

                FileStream.Close();

                return ReturnStream;
            }
        }

        /// <summary>
        /// Counts every entry GetListing returns for base path + Path; a null listing and an empty
        /// one both give 0.
        /// </summary>
        private int FilesCountFromFtp(string Path)
        {
            string FtpHost = Host;
            string FtpPort = Port;
            string FtpUsername = Username;
            string FtpPassword = Password;

            using (System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                System.Net.FtpClient.FtpListItem[] Directory = FtpClient.GetListing(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/"));

                FtpClient.Disconnect();

                if (Directory == null || Directory?.Length == 0) return 0;

                return Directory.Length;
            }
        }

        /// <summary>
        /// Counts directory entries other than the '.' and '..' entries, so subfolders are counted
        /// alongside files.
        /// </summary>
        private int FilesCountFromSftp(string Path)
        {
            string SftpHost = Host;
            string SftpPort = Port;
            string SftpUsername = Username;
            string SftpPassword = Password;

            using (Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
            {
                SftpClient.Connect();

                var Files = SftpClient.ListDirectory(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/")).Where(s => s.Name != "." && s.Name != "..").Select(s => s.FullName).ToList();

                SftpClient.Disconnect();

                if (Files == null || Files?.Count == 0) return 0;

                return Files.Count;
            }
        }

        /// <summary>
        /// Only files directly inside the folder are counted: EnumerateFiles without a search
        /// option skips subfolders. It throws DirectoryNotFoundException when the folder does not
        /// exist.
        /// </summary>
        private int FilesCountFromLocal(string Path)
        {
            var Files = Directory.EnumerateFiles(System.IO.Path.Combine(this.Path, Path));

            if (Files == null || Files?.Count() == 0) return 0;

            return Files.Count();
        }

        /// <summary>
        /// Opens a connection only to ask whether base path + Path is a directory, then
        /// disconnects.
        /// </summary>
        private bool DirectoryExistsFromFtp(string Path)
        {
            string FtpHost = Host;
            string FtpPort = Port;
            string FtpUsername = Username;
            string FtpPassword = Password;

            using (System.Net.FtpClient.FtpClient FtpClient = new System.Net.FtpClient.FtpClient())
            {
                FtpClient.Host = FtpHost;
                FtpClient.Port = int.Parse(FtpPort);
                FtpClient.Credentials = new NetworkCredential(FtpUsername, FtpPassword);
                FtpClient.Connect();

                bool Exists = FtpClient.DirectoryExists(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/"));

                FtpClient.Disconnect();

                return Exists;
            }
        }

        /// <summary>
        /// Uses the same SftpClient.Exists check that SaveToSftp uses to decide whether to run
        /// mkdir.
        /// </summary>
        private bool DirectoryExistsFromSftp(string Path)
        {
            string SftpHost = Host;
            string SftpPort = Port;
            string SftpUsername = Username;
            string SftpPassword = Password;

            using (Renci.SshNet.SftpClient SftpClient = new Renci.SshNet.SftpClient(SftpHost, int.Parse(SftpPort), SftpUsername, SftpPassword))
            {
                SftpClient.Connect();

                bool Exists = SftpClient.Exists(System.IO.Path.Combine(this.Path, Path).Replace("\\", "/"));

                SftpClient.Disconnect();

                return Exists;
            }
        }

        private bool DirectoryExistsFromLocal(string Path)
        {
            bool Exists = Directory.Exists(System.IO.Path.Combine(this.Path, Path));

            return Exists;
        }

        /// <summary>
        /// The provider value is title-cased with the current culture, then upper-cased, because
        /// Enum.TryParse is case-sensitive by default; "sftp" becomes "Sftp" then "SFTP". A
        /// missing, blank or unrecognised value throws inside the try and the catch maps it to
        /// LOCAL. TryParse also accepts numeric text, so "1" gives SFTP, and an out-of-range number
        /// reaches the callers' default branches.
        /// </summary>
        private ProviderEnum ExtractProvider()
        {
            try
            {
                string Provider = ExtractValueForKey("provider");

                if (string.IsNullOrWhiteSpace(Provider)) throw new ArgumentException("No provider specified.");

                Provider = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Provider);

                if (Enum.TryParse(Provider.ToUpper(), out ProviderEnum ProviderEnum)) return ProviderEnum;
                else throw new ArgumentException($"Invalid provider specified. Passed: { Provider }");
            }
            catch(Exception)
            {
                return ProviderEnum.LOCAL;
            }
        }

        /// <summary>
        /// Splits ConnectionString on ';' and picks the entry whose text starts with the key,
        /// compared case-insensitively; the value is whatever follows the single '='. A key also
        /// matches any longer key it prefixes. No match, two matching entries (SingleOrDefault
        /// throws), or a value containing '=' all yield string.Empty. Values are not trimmed, so
        /// "host = h" returns " h".
        /// </summary>
        public string ExtractValueForKey(string Key)
        {
            try
            {
                // Example: "provider=ftp;host=h;port=21" with key "PORT" matches "port=21" and
                // returns "21".
                string[] Splits = ConnectionString.Split(';');

                if (!Splits.Any(x => x.ToLowerInvariant().StartsWith(Key.ToLowerInvariant()))) return string.Empty;

                string Data = Splits.SingleOrDefault(x => x.ToLowerInvariant().StartsWith(Key.ToLowerInvariant()));

                string[] KeyValue = Data.Split('=');

                if (KeyValue.Length != 2) throw new ArgumentException($"Invalid { Key } formatting. Passed: { Data }");

                return KeyValue[1];
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
