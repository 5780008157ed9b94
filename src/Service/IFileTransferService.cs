/*
 * Declares the WCF operations of the blob-backed file service and the message contracts that
 * stream a whole file in one call in either direction. Upload sends a RemoteFileInfo, and download
 * sends a DownloadRequest and gets a RemoteFileInfo back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Service
{
    [ServiceContract]
    public interface IFileTransferService
    {
        [OperationContract]
        void UploadFile(RemoteFileInfo request);

        [OperationContract]
        RemoteFileInfo DownloadFile(DownloadRequest request);

        [OperationContract]
        List<ServerFileInfo> GetRemoteFileInfo(string RemoteLocation);

        [OperationContract]
        List<ServerDirectoryInfo> GetRemoteDirectoryInfo(string RemoteLocation);

        [OperationContract]
        void RemoveFile(string DirectoryName, string FileName);

        [OperationContract]
        void CreateFile(string DirectoryName, string FileName, string Contents, bool IsOverWrite);

        [OperationContract]
        string ReadFile(string DirectoryName, string FileName);

        [OperationContract]
        void CreateFolder(string ParentDirectoryName, string DirectoryName);

        [OperationContract]
        void DeleteFolder(string DirectoryName);

        [OperationContract]
        void RenameFolder(string ParentDirectoryName, string OldDirectoryName, string NewDirectoryName);

        [OperationContract]
        byte[] ReadFileByStream(string DirectoryName, string FileName);

        [OperationContract]
        void CreateFileByStream(string DirectoryName, string FileName, byte[] Contents, bool IsOverWrite);

        /// <summary>
        /// Only this three-argument MoveFile is exposed, and it always overwrites the target.
        /// </summary>
        [OperationContract]
        void MoveFile(string SourceFileName, string TargetDirectory, string TargetFileName);

        [OperationContract]
        void CopyFile(string SourceFileName, string TargetDirectory, string TargetFileName , bool IsOverWrite);
    }

    #region 클라이언트로부터 파일 다운로드 요청

    /// <summary>
    /// The download request carries only the file name, in the message body.
    /// </summary>
    [MessageContract]
    public class DownloadRequest
    {
        [MessageBodyMember]
        public string FileName;
    }

    #endregion

    #region 파일 요청에 대한 응답

    /// <summary>
    /// File metadata travels in SOAP headers that the receiver must process because of
    /// MustUnderstand, while the stream is the only body member, as a streamed message contract
    /// needs.
    /// </summary>
    [MessageContract]
    public class RemoteFileInfo : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public string DirectoryName;

        [MessageHeader(MustUnderstand = true)]
        public string FileName;

        [MessageHeader(MustUnderstand = true)]
        public long Length;

        [MessageBodyMember(Order = 1)]
        public System.IO.Stream FileByteStream;

        public void Dispose()
        {
            // Closes the stream and clears the field, so a second Dispose does nothing.
            if (FileByteStream != null)
            {
                FileByteStream.Close();
                FileByteStream = null;
            }
        }
    }

    #endregion
}
