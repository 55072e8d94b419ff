/*
 * Asynchronous file transfer with a remote side. It can upload a local file, raw bytes or text
 * lines, delete a file, download one file or all files matching the given extensions, and list the
 * names under a remote path. Transfers report progress through IProgress<int>, and most operations
 * report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Bellefen.Service
{
   public interface IRemoteFileService : IService
   {
      Task<bool> UploadFileAsync(FileInfo localFile, IProgress<int> progress);
      Task<bool> UploadFileContentsAsync(string destinationFileName, byte[] fileContents, IProgress<int> progress);
      Task<bool> UploadTextFileContentsAsync(string destinationFileName, string[] fileContents, IProgress<int> progress);
      Task<bool> DeleteFileAsync(string fileName);
      Task<bool> DownloadFileAsync(string remoteRelativePath, string destinationDirectory, IProgress<int> progress);
      /// <summary>
      /// Like the overload above, but also names the local file to write.
      /// </summary>
      Task<bool> DownloadFileAsync(string remoteRelativePath, string destinationDirectory, string localFilename, IProgress<int> progress);
      Task<bool> DownloadAllFilesAsync(string remoteRelativePath, string destinationDirectory, IProgress<int> progress,
         params string[] extensionFilter);
      Task<List<string>> DownloadFileList(string remoteRelativePath);
   }
}
