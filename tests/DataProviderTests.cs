/*
 * These xUnit tests cover DataProvider in two ways. One test splits a connection string into its
 * host, port, username, password and path. A theory runs the same write, read, existence, count
 * and delete sequence against local, ftp and sftp providers. Each run writes under a fresh GUID
 * folder, so repeated runs start from an empty sub/dir.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using com.galnotia.sw.core.system.io;
using Xunit;

namespace com.galnotia.sw.core.tests
{
    public class DataProviderTests
    {
        [Fact]
        public void ReadsTheConnectionString()
        {
            DataProvider DataProvider = new DataProvider("provider=ftp;host=example.org;port=21;username=user;password=secret;path=root/dir");

            Assert.Equal("example.org", DataProvider.Host);
            // Port comes back as the string "21", not as a number.
            Assert.Equal("21", DataProvider.Port);
            Assert.Equal("user", DataProvider.Username);
            Assert.Equal("secret", DataProvider.Password);
            Assert.Equal("root/dir", DataProvider.Path);
            // A connection string without a host key gives an empty Host rather than null or an
            // exception.
            Assert.Equal(string.Empty, new DataProvider("provider=local").Host);
            // A connection string of only whitespace throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new DataProvider(" "));
        }

        // The ftp and sftp servers are the ones that tests/run.sh starts; the ftp root is relative to the server's own.
        [Theory]
        [InlineData("provider=local", true)]
        [InlineData("provider=ftp;host=127.0.0.1;port=2121;username=galnotia;password=galnotia", false)]
        [InlineData("provider=sftp;host=127.0.0.1;port=2222;username=galnotia;password=galnotia", true)]
        public async Task WritesReadsCountsAndDeletes(string Provider, bool InTemp)
        {
            string Root = Guid.NewGuid().ToString();
            // Local and sftp runs root the GUID under the system temp folder. The ftp run uses the
            // bare GUID as a relative path.
            DataProvider DataProvider = new DataProvider($"{ Provider };path={ (InTemp ? Path.Combine(Path.GetTempPath(), Root) : Root) }");
            byte[] Data = Encoding.UTF8.GetBytes("galnotia");

            Assert.True(await DataProvider.WriteAsync("a.txt", Data, "sub/dir"));
            // WriteAsync takes a stream as well as a byte array, and both overloads accept the
            // subfolder and create it as needed.
            Assert.True(await DataProvider.WriteAsync("b.txt", new MemoryStream(Data), "sub/dir"));

            Assert.Equal(Data, await DataProvider.ReadByteAsync("a.txt", "sub/dir"));
            Assert.Equal("galnotia", new StreamReader(await DataProvider.ReadStreamAsync("b.txt", "sub/dir")).ReadToEnd());
            // Reading a file that does not exist gives an empty array, not null or an exception.
            Assert.Empty(await DataProvider.ReadByteAsync("c.txt", "sub/dir"));
            Assert.True(await DataProvider.DirectoryExistsAsync("sub/dir"));
            Assert.False(await DataProvider.DirectoryExistsAsync("sub/none"));
            // Only the two files written above are in the fresh folder, so the count is 2.
            Assert.Equal(2, await DataProvider.FilesCountAsync("sub/dir"));

            Assert.True(await DataProvider.DeleteAsync("a.txt", "sub/dir"));
            Assert.Empty(await DataProvider.ReadByteAsync("a.txt", "sub/dir"));
            // After a.txt is deleted, only b.txt remains, so the count drops from 2 to 1.
            Assert.Equal(1, await DataProvider.FilesCountAsync("sub/dir"));
        }
    }
}
