/*
 * Exposes a folder-and-file view over one Azure blob container through a WCF service class, plus
 * two data contracts that carry listing results. Each operation reads the account name and key
 * from static settings and builds a fresh storage account, client and container reference. It
 * turns backslashes in paths into forward slashes and then works on block blobs whose names act as
 * paths. File writes delete an existing blob before uploading, and moves and renames go through
 * one copy-then-delete helper. Most failures reach the client as a FaultException carrying only
 * the original message, and no state is shared between calls beyond the static settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Service
{
    public class FileTranfer : IFileTransferService
    {
        /// <summary>
        /// Read once, when the type is first used; a missing setting makes ToString run on null
        /// inside the static initializer, and the type then cannot be used at all.
        /// </summary>
        static private string storage_name = ConfigurationManager.AppSettings["STORAGE_NAME"].ToString();
        static private string storage_key = ConfigurationManager.AppSettings["STORAGE_KEY"].ToString();
        /// <summary>
        /// Format template: {0} receives the account name and {1} the account key in
        /// CreateStorageAccountFromConnectionString.
        /// </summary>
        static private string storage_conn = @"DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}";
        /// <summary>
        /// Every operation works inside this one container; folder names exist only as prefixes of
        /// blob names within it.
        /// </summary>
        static private string ContainerName = "fileroot";

        /// <summary>
        /// 접근 통로를 만드는 함수
        /// </summary>
        /// <param name="name"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        static private CloudStorageAccount CreateStorageAccountFromConnectionString(string name, string key)
        {
            string connectionString = string.Format(storage_conn, name, key);

            CloudStorageAccount storageAccount;
            // Parse rejects a malformed string with FormatException or ArgumentException; both
            // catch blocks rethrow with a bare throw, so the original exception and stack reach
            // the caller, which wraps them in a FaultException.
            try
            {
                storageAccount = CloudStorageAccount.Parse(connectionString);
            }
            catch(FormatException)
            {
                throw;
            }
            catch(ArgumentException)
            {
                throw;
            }
            return storageAccount;
        }

        /// <summary>
        /// Returns the whole blob named by request.FileName as a streamed message; a missing blob
        /// becomes a fault whose message is "File not found".
        /// </summary>
        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            Stream stream = null;

            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);

                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);
                // Backslashes become slashes, so "docs\a.txt" addresses blob "docs/a.txt"; unlike
                // the write operations, this one neither creates the container nor joins a
                // directory name.
                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(request.FileName.Replace("\\", "/"));

                if (!blob.Exists())
                    throw new FileNotFoundException("File not found", request.FileName);

                // The blob is buffered fully in memory before it is returned, so memory use grows
                // with the file size.
                stream = new MemoryStream();

                blob.DownloadToStream(stream);

                // DownloadToStream leaves the position at the end; rewinding lets the receiver
                // read from the first byte.
                stream.Position = 0;

                // DirectoryName is left unset in the reply; Length is taken from the buffered
                // stream, not from the blob properties.
                RemoteFileInfo result = new RemoteFileInfo
                {
                    FileName = request.FileName,
                    Length = stream.Length,
                    FileByteStream = stream
                };

                return result;

            }
            catch (Exception ex)
            {

                // Any failure, the not-found case above included, reaches the client only as its
                // message text.
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 스토어지에 파일을 업로드 시킨다.
        /// </summary>
        /// <param name="request"></param>
        public void UploadFile(RemoteFileInfo request)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                // The container is created on the first write, so an empty account needs no setup.
                blobContainer.CreateIfNotExists();

                // Only the directory part has its backslashes replaced; FileName is joined as
                // given.
                string blobPath = System.IO.Path.Combine(request.DirectoryName.Replace("\\", "/"), request.FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                // An existing blob and its snapshots are removed first, so the upload replaces the
                // old content.
                if (blob.Exists())
                {
                    blob.Delete(DeleteSnapshotsOption.IncludeSnapshots);
                }

                // Uploads request.FileByteStream from its current position to its end.
                blob.UploadFromStream(request.FileByteStream);
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 해당 디렉토리의 파일 정보를 가져온다.
        /// </summary>
        /// <param name="RemoteLocation"></param>
        /// <returns></returns>
        public List<ServerFileInfo> GetRemoteFileInfo(string RemoteLocation)
        {
            try
            {
                // Makes the prefix match slash-separated blob names; the pair replacement below
                // runs once, so three slashes in a row end up as two.
                RemoteLocation = RemoteLocation.Replace("\\", "/");
                RemoteLocation = RemoteLocation.Replace("//", "/"); // 첫 문자가 \일 경우에는 /이 두번 가게된다, 기존 파일도 첫번째도 \로 시작.

                List<ServerFileInfo> result = new List<ServerFileInfo>();

                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);
                // Without the flat-listing flag, ListBlobs returns only items directly under the
                // prefix, with deeper names grouped into CloudBlobDirectory entries.
                IEnumerable<IListBlobItem> list = blobContainer.ListBlobs(RemoteLocation);
                // Keeps only block blobs, so subfolders and other blob types are left out of the
                // result.
                List<IListBlobItem> blobs = list.Where(b => b is CloudBlockBlob).ToList();

                foreach (CloudBlockBlob blob in blobs)
                {
                    result.Add(new ServerFileInfo
                    {
                        FileName = System.IO.Path.GetFileName(blob.Uri.LocalPath),
                        Length = blob.Properties.Length
                    });
                }

                return result;

            }
            catch (Exception)
            {
                // Any failure, a null RemoteLocation included, yields null instead of a fault, so
                // callers must check for null as well as for an empty list.
                return null;
            }
        }

        /// <summary>
        /// 파일을 제거한다.
        /// </summary>
        /// <param name="DirectoryName"></param>
        /// <param name="FileName"></param>
        public void RemoveFile(string DirectoryName, string FileName)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                string blobPath = System.IO.Path.Combine(DirectoryName.Replace("\\", "/"), FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                // Removing a name that does not exist is a silent no-op; snapshots are deleted
                // with the blob.
                if (blob.Exists())
                {
                    blob.Delete(DeleteSnapshotsOption.IncludeSnapshots);
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 파일을 작성한다.
        /// </summary>
        /// <param name="DirectoryName"></param>
        /// <param name="FileName"></param>
        /// <param name="Contents"></param>
        /// <param name="IsOverWrite"></param>
        public void CreateFile(string DirectoryName, string FileName, string Contents, bool IsOverWrite)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                blobContainer.CreateIfNotExists();
                
                string blobPath = System.IO.Path.Combine(DirectoryName.Replace("\\","/"), FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                // If the blob exists, IsOverWrite false returns without writing or reporting
                // anything, and true deletes it first.
                if (blob.Exists())
                {
                    if(IsOverWrite)
                        blob.Delete(DeleteSnapshotsOption.IncludeSnapshots);
                    else
                        return;
                }

                // Encoding.Default is the server's system code page; ReadFile decodes with the
                // same encoding, so the two match, but characters outside that code page may not
                // survive.
                blob.UploadText(Contents, System.Text.Encoding.Default);
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        public string ReadFile(string DirectoryName, string FileName)
        {

            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                // Even a read creates the container when it is missing.
                blobContainer.CreateIfNotExists();

                string blobPath = System.IO.Path.Combine(DirectoryName.Replace("\\", "/"), FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                if (blob.Exists())
                {
                    return blob.DownloadText(System.Text.Encoding.Default);
                }
                else
                {
                    // This fault is caught by the handler below and rewrapped with the same
                    // message, so the client sees this text.
                    throw new FaultException("파일이 존재하지 않습니다.");
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 디렉토리의 정보를 가져온다.
        /// </summary>
        /// <param name="RemoteLocation"></param>
        public List<ServerDirectoryInfo> GetRemoteDirectoryInfo(string RemoteLocation)
        {
            // There is no try block and no backslash conversion here, so storage errors propagate
            // unchanged and RemoteLocation must already use slashes.
            CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
            CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
            CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);
            // Hierarchical listing: each CloudBlobDirectory is a name prefix one level below
            // RemoteLocation, ending in "/".
            IEnumerable<IListBlobItem> list = blobContainer.ListBlobs(RemoteLocation);
            List<IListBlobItem> directories = list.Where(b => b is CloudBlobDirectory).ToList();
            List<ServerDirectoryInfo> result = new List<ServerDirectoryInfo>();

            foreach (CloudBlobDirectory directory in directories)
            {
                result.Add(new ServerDirectoryInfo
                {
                    DirName = Path.GetFileName(Path.GetDirectoryName(directory.Uri.LocalPath)),
                    DirPathName = directory.Uri.LocalPath
                });
            }

            return result;
        }

        /// <summary>
        /// 디렉토리를 만든다.
        /// </summary>
        /// <param name="ParentDirectoryName"></param>
        /// <param name="DirectoryName"></param>
        public void CreateFolder(string ParentDirectoryName, string DirectoryName)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                blobContainer.CreateIfNotExists();

                // 블롭 저장소의 디렉토리는 그 아래 블롭이 있는 동안만 있으므로, 디렉토리 이름으로 빈 블롭을 둔다.
                string blobPath = System.IO.Path.Combine(ParentDirectoryName.Replace("\\", "/"), DirectoryName) + "/";

                // An empty blob whose name ends in "/" makes a hierarchical listing of the parent
                // show the folder even with no files in it; an existing marker is simply
                // overwritten.
                blobContainer.GetBlockBlobReference(blobPath).UploadText("");
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 디렉토리를 제거한다.
        /// </summary>
        /// <param name="DirectoryName"></param>
        public void DeleteFolder(string DirectoryName)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                // Trims trailing slashes and adds exactly one, so "docs\sub\" and "docs/sub" both
                // give "docs/sub/"; without that slash a sibling such as "docs/subway" would match
                // too.
                string prefix = DirectoryName.Replace("\\", "/").TrimEnd('/') + "/";

                // The flat listing returns blobs at every depth under the prefix, the CreateFolder
                // marker included, so the whole subtree of block blobs is deleted.
                foreach (CloudBlockBlob blob in blobContainer.ListBlobs(prefix, true).OfType<CloudBlockBlob>())
                {
                    blob.Delete(DeleteSnapshotsOption.IncludeSnapshots);
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 디렉토리 이름을 변경한다.
        /// </summary>
        /// <param name="ParentDirectoryName"></param>
        /// <param name="OldDirectoryName"></param>
        /// <param name="NewDirectoryName"></param>
        public void RenameFolder(string ParentDirectoryName, string OldDirectoryName, string NewDirectoryName)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                // The trailing "/" keeps siblings whose names merely start with the old folder
                // name out of the match.
                string oldPrefix = System.IO.Path.Combine(ParentDirectoryName.Replace("\\", "/"), OldDirectoryName) + "/";
                string newPrefix = System.IO.Path.Combine(ParentDirectoryName.Replace("\\", "/"), NewDirectoryName) + "/";

                foreach (CloudBlockBlob blob in blobContainer.ListBlobs(oldPrefix, true).OfType<CloudBlockBlob>())
                {
                    // With old prefix "p/old/" (6 characters) and new prefix "p/new/", blob
                    // "p/old/sub/f.txt" goes to "p/new/sub/f.txt"; each blob overwrites its target
                    // and is deleted after its copy succeeds, one at a time, so an exception stops
                    // the loop with earlier blobs already moved.
                    CopyBlob(blob.Name, newPrefix + blob.Name.Substring(oldPrefix.Length), true, true);
                }
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        public byte[] ReadFileByStream(string DirectoryName, string FileName)
        {

            byte[] byteArray = new byte[0];
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                blobContainer.CreateIfNotExists();

                string blobPath = System.IO.Path.Combine(DirectoryName.Replace("\\", "/"), FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                if (blob.Exists())
                {
                    // Exists() has just loaded the blob properties, so Properties.Length sizes the
                    // buffer that the download fills from index 0.
                    byteArray = new byte[blob.Properties.Length];
                    blob.DownloadToByteArray(byteArray, 0);
                }
                else
                {
                    // Rewrapped by the handler below with the same message.
                    throw new FaultException("파일이 존재하지 않습니다.");
                }

            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }

            return byteArray;
        }

        public void CreateFileByStream(string DirectoryName, string FileName, byte[] Contents, bool IsOverWrite)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                blobContainer.CreateIfNotExists();

                string blobPath = System.IO.Path.Combine(DirectoryName.Replace("\\", "/"), FileName);

                CloudBlockBlob blob = blobContainer.GetBlockBlobReference(blobPath);

                // Same rule as CreateFile: an existing blob is kept silently unless IsOverWrite is
                // true.
                if (blob.Exists())
                {
                    if (IsOverWrite)
                        blob.Delete(DeleteSnapshotsOption.IncludeSnapshots);
                    else
                        return;
                }

                // A null Contents throws at Contents.Length and surfaces as a fault; an empty
                // array creates a zero-length blob.
                blob.UploadFromByteArray(Contents, 0, Contents.Length);
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// This two-name overload is outside the service contract and lets the caller decide
        /// whether an existing target blocks the move; CopyBlob converts backslashes in both names.
        /// </summary>
        public void MoveFile(string SourceFileName, string TargetFileName, bool IsOverWrite)
        {
            CopyBlob(SourceFileName, TargetFileName, IsOverWrite, true);
        }

        /// <summary>
        /// Joins directory and file name, then moves with overwrite always on.
        /// </summary>
        public void MoveFile(string SourceFileName, string TargetDirectory, string TargetFileName)
        {
            MoveFile(SourceFileName, System.IO.Path.Combine(TargetDirectory.Replace("\\", "/"), TargetFileName), true);
        }

        public void CopyFile(string SourceFileName, string TargetDirectory, string TargetFileName, bool IsOverWrite)
        {
            // Same join as the move, but IsMove is false, so the source is kept.
            CopyBlob(SourceFileName, System.IO.Path.Combine(TargetDirectory.Replace("\\", "/"), TargetFileName), IsOverWrite, false);
        }

        /// <summary>
        /// 파일을 서버 안에서 복사하고, IsMove이면 원본을 지운다.
        /// </summary>
        /// <param name="SourceFileName"></param>
        /// <param name="TargetFileName"></param>
        /// <param name="IsOverWrite"></param>
        /// <param name="IsMove"></param>
        static private void CopyBlob(string SourceFileName, string TargetFileName, bool IsOverWrite, bool IsMove)
        {
            try
            {
                CloudStorageAccount storageAccount = CreateStorageAccountFromConnectionString(storage_name, storage_key);
                CloudBlobClient serviceClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer blobContainer = serviceClient.GetContainerReference(ContainerName);

                CloudBlockBlob source = blobContainer.GetBlockBlobReference(SourceFileName.Replace("\\", "/"));
                CloudBlockBlob target = blobContainer.GetBlockBlobReference(TargetFileName.Replace("\\", "/"));

                // An existing target with IsOverWrite false ends the call silently, leaving both
                // blobs untouched, so a skipped move also keeps its source.
                if (target.Exists() && !IsOverWrite)
                    return;

                // Starts a copy inside the storage service; no file data passes through this
                // process.
                target.StartCopy(source);

                // 복사는 비동기로 진행되므로, 끝날 때까지 기다린 뒤에 원본을 지운다.
                while (target.CopyState.Status == CopyStatus.Pending)
                {
                    // Refreshes CopyState every 100 ms and holds the service thread until the copy
                    // leaves Pending, with no time limit.
                    System.Threading.Thread.Sleep(100);
                    target.FetchAttributes();
                }

                // A failed or aborted copy raises IOException with the storage status text, which
                // becomes a fault below, and the source is kept.
                if (target.CopyState.Status != CopyStatus.Success)
                    throw new IOException(target.CopyState.StatusDescription);

                // The URI check stops a blob moved onto its own name from being deleted after
                // copying onto itself.
                if (IsMove && source.Uri != target.Uri)
                    source.Delete(DeleteSnapshotsOption.IncludeSnapshots);
            }
            catch (Exception ex)
            {
                throw new FaultException(ex.Message);
            }
            finally
            {
            }
        }
    }
    #region 서버에 있는 파일들 정보

    /// <summary>
    /// Data contract for one file entry from GetRemoteFileInfo; objects created with new start with
    /// an empty name and zero length.
    /// </summary>
    [DataContract]
    public class ServerFileInfo
    {
        private string fileName = "";
        private long length = 0;

        [DataMember]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        [DataMember]
        public long Length
        {
            get { return length; }
            set { length = value; }
        }
    }

    #endregion

    #region 서버에 있는 디렉토리들 정보

    /// <summary>
    /// Folder entry from GetRemoteDirectoryInfo: DirName is the last path segment, DirPathName the
    /// full URI path.
    /// </summary>
    [DataContract]
    public class ServerDirectoryInfo
    {
        private string dirName = "";
        private string dirPathName = "";

        [DataMember]
        public string DirName
        {
            get { return dirName; }
            set { dirName = value; }
        }

        [DataMember]
        public string DirPathName
        {
            get { return dirPathName; }
            set { dirPathName = value; }
        }
    }

    #endregion
}
