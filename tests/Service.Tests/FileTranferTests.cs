/*
 * Exercises every file and folder operation of the file-transfer service over HTTP and checks the
 * results only through the service's own read and list calls. Each test writes under its own
 * random folder, creates what it needs, calls one operation and then reads state back to assert on
 * it. Tests share one client channel but no files, so they can run in any order.
 */
using System;
using System.IO;
using System.ServiceModel;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// Calls the running service (start.sh) at its route, as a WCF client does.
    /// </summary>
    public class FileTranferTests
    {
        /// <summary>
        /// One channel, created once and shared by all tests in the class, with the default
        /// BasicHttpBinding, so every call is a plain SOAP request to the route.
        /// </summary>
        static readonly IFileTransferService service = new ChannelFactory<IFileTransferService>(
            new BasicHttpBinding(), "http://127.0.0.1:8080/FileTranfer").CreateChannel();

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// folder ("N" gives 32 hex digits with no hyphens) and never sees another test's files.
        /// </summary>
        readonly string dir = "tests/" + Guid.NewGuid().ToString("N");

        [Fact]
        public void UploadFile_StoresStreamUnderDirectoryAndName()
        {
            byte[] bytes = { 1, 2, 3, 250 };
            // Length is set by hand to match the array, 4 here, alongside the stream.
            service.UploadFile(new RemoteFileInfo { DirectoryName = dir, FileName = "up.bin", Length = bytes.Length, FileByteStream = new MemoryStream(bytes) });

            Assert.Equal(bytes, service.ReadFileByStream(dir, "up.bin"));
        }

        [Fact]
        public void DownloadFile_ReturnsBytesAndLength()
        {
            byte[] bytes = { 9, 8, 7 };
            service.CreateFileByStream(dir, "down.bin", bytes, true);

            // Unlike the other calls, DownloadFile takes one combined path rather than a folder
            // and a name.
            RemoteFileInfo info = service.DownloadFile(new DownloadRequest { FileName = dir + "/down.bin" });
            MemoryStream read = new MemoryStream();
            // The returned stream is copied out before the asserts so its bytes can be compared as
            // an array.
            info.FileByteStream.CopyTo(read);

            Assert.Equal(3, info.Length);
            Assert.Equal(bytes, read.ToArray());
        }

        [Fact]
        public void GetRemoteFileInfo_ListsOnlyFilesDirectlyUnderFolder()
        {
            service.CreateFile(dir, "a.txt", "hello", true);
            service.CreateFile(dir + "/sub", "b.txt", "b", true);

            // Assert.Single proves that sub/b.txt, one level deeper, is not counted; the length 5
            // is the five characters of "hello".
            ServerFileInfo file = Assert.Single(service.GetRemoteFileInfo(dir + "/"));
            Assert.Equal("a.txt", file.FileName);
            Assert.Equal(5, file.Length);
        }

        [Fact]
        public void GetRemoteDirectoryInfo_ListsSubfolders()
        {
            // A file sits beside the subfolder, so Assert.Single also proves that files are not
            // listed as folders.
            service.CreateFile(dir + "/sub", "b.txt", "b", true);
            service.CreateFile(dir, "a.txt", "a", true);

            ServerDirectoryInfo folder = Assert.Single(service.GetRemoteDirectoryInfo(dir + "/"));
            // EndsWith allows DirPathName to carry a prefix in front of the test folder, and the
            // trailing slash is expected.
            Assert.EndsWith(dir + "/sub/", folder.DirPathName);
            Assert.Equal("sub", folder.DirName);
        }

        [Fact]
        public void RemoveFile_DeletesTheFile()
        {
            service.CreateFile(dir, "gone.txt", "x", true);

            service.RemoveFile(dir, "gone.txt");

            Assert.Empty(service.GetRemoteFileInfo(dir + "/"));
        }

        [Fact]
        public void CreateFile_ReadFile_OverwriteOnlyWhenAsked()
        {
            service.CreateFile(dir, "t.txt", "first", true);
            Assert.Equal("first", service.ReadFile(dir, "t.txt"));

            // With overwrite false the existing "first" must survive.
            service.CreateFile(dir, "t.txt", "second", false);
            Assert.Equal("first", service.ReadFile(dir, "t.txt"));

            service.CreateFile(dir, "t.txt", "third", true);
            Assert.Equal("third", service.ReadFile(dir, "t.txt"));
        }

        [Fact]
        public void CreateFileByStream_ReadFileByStream_OverwriteOnlyWhenAsked()
        {
            service.CreateFileByStream(dir, "b.bin", new byte[] { 1, 2 }, true);
            Assert.Equal(new byte[] { 1, 2 }, service.ReadFileByStream(dir, "b.bin"));

            service.CreateFileByStream(dir, "b.bin", new byte[] { 3 }, false);
            Assert.Equal(new byte[] { 1, 2 }, service.ReadFileByStream(dir, "b.bin"));

            service.CreateFileByStream(dir, "b.bin", new byte[] { 4, 5, 6 }, true);
            Assert.Equal(new byte[] { 4, 5, 6 }, service.ReadFileByStream(dir, "b.bin"));
        }

        [Fact]
        public void CreateFolder_IsListedUnderParent()
        {
            service.CreateFolder(dir, "new");

            ServerDirectoryInfo folder = Assert.Single(service.GetRemoteDirectoryInfo(dir + "/"));
            Assert.EndsWith(dir + "/new/", folder.DirPathName);
        }

        [Fact]
        public void DeleteFolder_RemovesEveryBlobUnderIt()
        {
            service.CreateFile(dir + "/old", "a.txt", "a", true);
            service.CreateFile(dir + "/old/deep", "b.txt", "b", true);

            // The nested old/deep/b.txt is included, so an empty listing shows that the whole tree
            // went, not just the top level.
            service.DeleteFolder(dir + "/old");

            Assert.Empty(service.GetRemoteDirectoryInfo(dir + "/"));
        }

        [Fact]
        public void RenameFolder_MovesNestedFiles()
        {
            service.CreateFile(dir + "/b", "a.txt", "a", true);
            service.CreateFile(dir + "/b/deep", "b.txt", "b", true);

            // Arguments are parent folder, old name and new name.
            service.RenameFolder(dir, "b", "c");

            Assert.EndsWith(dir + "/c/", Assert.Single(service.GetRemoteDirectoryInfo(dir + "/")).DirPathName);
            Assert.Equal("a", service.ReadFile(dir + "/c", "a.txt"));
            Assert.Equal("b", service.ReadFile(dir + "/c/deep", "b.txt"));
        }

        [Fact]
        public void MoveFile_ReplacesTargetAndRemovesSource()
        {
            service.CreateFile(dir, "s.txt", "source", true);
            service.CreateFile(dir + "/t", "m.txt", "old", true);

            service.MoveFile(dir + "/s.txt", dir + "/t", "m.txt");

            Assert.Equal("source", service.ReadFile(dir + "/t", "m.txt"));
            // The root listing holds only folder t, so an empty file list shows that s.txt is
            // gone.
            Assert.Empty(service.GetRemoteFileInfo(dir + "/"));

            // Moving a file onto its own path must leave its content in place.
            service.MoveFile(dir + "/t/m.txt", dir + "/t", "m.txt");
            Assert.Equal("source", service.ReadFile(dir + "/t", "m.txt"));
        }

        [Fact]
        public void MoveFile_ByFullPaths_OnServiceInstance()
        {
            service.CreateFile(dir, "s.txt", "source", true);

            // This overload is called on a local instance rather than through the channel, while
            // the checks go through the channel, so the test expects both to reach the same
            // storage.
            new FileTranfer().MoveFile(dir + "/s.txt", dir + "/moved.txt", false);

            Assert.Equal("moved.txt", Assert.Single(service.GetRemoteFileInfo(dir + "/")).FileName);
            Assert.Equal("source", service.ReadFile(dir, "moved.txt"));
        }

        [Fact]
        public void CopyFile_KeepsSource_OverwriteOnlyWhenAsked()
        {
            service.CreateFile(dir, "s.txt", "first", true);

            // The target folder c does not exist yet when the copy is made.
            service.CopyFile(dir + "/s.txt", dir + "/c", "copy.txt", true);
            Assert.Equal("first", service.ReadFile(dir, "s.txt"));
            Assert.Equal("first", service.ReadFile(dir + "/c", "copy.txt"));

            service.CreateFile(dir, "s.txt", "second", true);
            service.CopyFile(dir + "/s.txt", dir + "/c", "copy.txt", false);
            Assert.Equal("first", service.ReadFile(dir + "/c", "copy.txt"));
        }

        [Fact]
        public void ReadingMissingFile_RaisesFault()
        {
            // ThrowsAny also accepts types derived from FaultException, such as a typed
            // FaultException<T>.
            Assert.ThrowsAny<FaultException>(() => service.ReadFile(dir, "missing.txt"));
            Assert.ThrowsAny<FaultException>(() => service.DownloadFile(new DownloadRequest { FileName = dir + "/missing.txt" }));
        }
    }
}
