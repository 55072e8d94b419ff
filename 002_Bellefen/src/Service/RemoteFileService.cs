/*
 * Moves files to and from a remote file service over FTP once service discovery has announced a
 * service of type "file". The discovery subscription stores that service's descriptor and sets
 * Ready. Every public operation checks Ready first and builds its request URI from the
 * descriptor's resolved URI plus a relative path. Downloads and uploads copy data in 4096-byte
 * chunks and report each chunk's byte count to the optional progress sink. Most operations return
 * false or null on failure instead of throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;
using Bellefen.Core;
using System.Linq;
using DynamicData;
using System.Reactive.Disposables;

namespace Bellefen.Service
{
    public class RemoteFileService : ServiceBase, IRemoteFileService
    {
        private const string REMOTE_FILE_SERVICE_TYPE = "file";
        private const string MKWRAPPER_FTP_USER = "anonymous";
        private const string MKWRAPPER_FTP_PASS = "";
        
        /// <summary>
        /// Guards Dispose(bool) so a second call does nothing.
        /// </summary>
        private bool disposed_ = false;
        private readonly IDisposable cleanup_;

        /// <summary>
        /// Set and cleared only by ServiceList_Changed, always together with Ready, which the
        /// operations check before they read it.
        /// </summary>
        private ServiceDescriptor ftpDescriptor_;

        public RemoteFileService(
            String name, bool required,
            BellefenInstance mtinstance
            ) : base(name, required)
        {
            // DynamicData's Connect first emits the items already in the list as Add changes, so a
            // file service discovered earlier makes this service Ready during construction.
            cleanup_ = mtinstance.Services.Connect().Subscribe(ServiceList_Changed);
        }

        /// <summary>
        /// Lists the remote directory and keeps names whose last dot-separated part exactly matches
        /// one of extensionFilter, case-sensitive. Each kept file is then downloaded into
        /// destinationDirectory under its listed name. Returns false if not ready or if listing
        /// fails; otherwise true only if every download succeeded.
        /// </summary>
        public async Task<bool> DownloadAllFilesAsync(string remoteRelativePath, string destinationDirectory, IProgress<int> progress, params string[] extensionFilter) {
            if (!Ready)
                return false;

            var files = await DownloadFileList(remoteRelativePath);
            if (files == null)
                return false;

            // Walking backwards lets RemoveAt run without shifting entries not yet checked.
            // Example: "run.log.txt" splits into three parts and is tested as "txt", while a name
            // with no dot is tested as a whole. With no filter given, every name is removed and
            // the method returns true without downloading.
            for (int i = files.Count - 1; i >= 0; i--)
            {
                var lastIndex = files[i].Split('.').Length - 1;
                if (!extensionFilter.Contains<string>(files[i].Split('.')[lastIndex]))
                {
                    files.RemoveAt(i);
                }
            }

            bool res = true;
            // Every file is attempted even after a failure, and any single false makes the overall
            // result false.
            foreach (var f in files) {
                var res2 = await DownloadFileAsync(f, destinationDirectory, progress);
                res = res2 && res;
            }

            return res;
        }

        /// <summary>
        /// Returns false when not ready, when the target lies outside destinationDirectory, or on
        /// any error during the transfer.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string remoteRelativePath, string destinationDirectory, string localFilename, IProgress<int> progress) {
            if (!Ready)
                return false;
            // Example: with localFilename "../x.bin" the full path resolves outside
            // destinationDirectory, so the check below returns false before anything is created.
            string localPath = destinationDirectory + "/" + localFilename;
            if (!IsInsideDirectory(destinationDirectory, localPath))
                return false;
            // Only destinationDirectory itself is created; a subfolder named inside localFilename
            // must already exist, or File.Create throws and the method returns false.
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            FtpWebRequest ftpReq = (FtpWebRequest)WebRequest.Create(ftpDescriptor_.ResolvedUri + "/" + remoteRelativePath);

            ftpReq.Method = WebRequestMethods.Ftp.DownloadFile;
            ftpReq.UseBinary = true;
            ftpReq.KeepAlive = false;
            ftpReq.Credentials = new NetworkCredential(MKWRAPPER_FTP_USER, MKWRAPPER_FTP_PASS);

            try
            {
                using (WebResponse response = await ftpReq.GetResponseAsync())
                {
                    using (Stream stream = response.GetResponseStream())
                    {

                        // File.Create overwrites any existing file at localPath.
                        using (FileStream fs = File.Create(localPath)) {
                            byte[] data = new byte[4096];
                            int bytes;

                            while ((bytes = await stream.ReadAsync(data, 0, data.Length)) > 0)
                            {
                                fs.Write(data, 0, bytes);
                                // Reports the bytes in this chunk, not a running total or a
                                // percentage, so callers must sum the values.
                                progress?.Report(bytes);
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any failure ends as false, and a partly written file stays on disk.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appending a separator to the base stops a sibling with a shared prefix from passing: for
        /// base "/data/out", the path "/data/outside/f" fails because it does not start with
        /// "/data/out/". The directory path itself also fails. The comparison is ordinal, so case
        /// must match, and any path that GetFullPath rejects yields false.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path) {
            try
            {
                string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The remote relative path doubles as the local file name, so a path with folders writes
        /// into matching subfolders of destinationDirectory.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string remoteRelativePath, string destinationDirectory, IProgress<int> progress) {
            return await DownloadFileAsync(remoteRelativePath, destinationDirectory, remoteRelativePath, progress);
        }

        /// <summary>
        /// Returns one entry per line of the FTP directory listing, as the server sends it. Returns
        /// null when not ready or on any failure; an empty list means the listing succeeded but had
        /// no lines.
        /// </summary>
        public async Task<List<string>> DownloadFileList(string remoteRelativePath) {
            if (!Ready)
                return null;

            List<string> fileList = new List<string>();

            FtpWebRequest ftpReq = (FtpWebRequest)WebRequest.Create(ftpDescriptor_.ResolvedUri + "/" + remoteRelativePath);

            ftpReq.Method = WebRequestMethods.Ftp.ListDirectory;
            ftpReq.UseBinary = true;
            ftpReq.KeepAlive = false;
            ftpReq.Credentials = new NetworkCredential(MKWRAPPER_FTP_USER, MKWRAPPER_FTP_PASS);

            try
            {
                using (var response = await ftpReq.GetResponseAsync())
                {
                    using (var sourceStream = new StreamReader(response.GetResponseStream()))
                    {
                        string ln;
                        while ((ln = await sourceStream.ReadLineAsync()) != null)
                        {
                            fileList.Add(ln);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return fileList;
        }

        /// <summary>
        /// Uploads under the file's bare Name, so the remote name never includes the local folders.
        /// </summary>
        public async Task<bool> UploadFileAsync(FileInfo localFile, IProgress<int> progress) {
            if (!Ready || localFile == null || !localFile.Exists)
                return false;

            long bytesToSend = localFile.Length;
            FtpWebRequest ftpReq = BuildUploadRequest(localFile.Name, bytesToSend);

            try
            {
                using (FileStream fs = File.OpenRead(localFile.FullName))
                {
                    using (Stream ftps = await ftpReq.GetRequestStreamAsync())
                    {
                        while (bytesToSend > 0)
                        {
                            // Example: a 10000-byte file goes out as chunks of 4096, 4096 and 1808
                            // bytes, which together match the ContentLength set by
                            // BuildUploadRequest.
                            int chunk = (bytesToSend > 4096) ? 4096 : (int)bytesToSend;
                            byte[] data = new byte[chunk];
                            fs.Read(data, 0, chunk);
                            await ftps.WriteAsync(data, 0, chunk);

                            bytesToSend -= chunk;
                            progress?.Report(chunk);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            // This response call is outside the try, so an error reported here faults the task
            // instead of returning false.
            using (WebResponse response = await ftpReq.GetResponseAsync())
            {
                response.Close();
            }
            return true;
        }

        /// <summary>
        /// Same transfer as UploadFileAsync, but from memory, advancing offset through the array
        /// instead of reading a file. An empty array writes no data, but the request and response
        /// still run.
        /// </summary>
        public async Task<bool> UploadFileContentsAsync(string destinationFileName, byte[] fileContents, IProgress<int> progress) {
            if (!Ready || fileContents == null || string.IsNullOrWhiteSpace(destinationFileName))
                return false;

            int bytesToSend = fileContents.Length;
            FtpWebRequest ftpReq = BuildUploadRequest(destinationFileName, bytesToSend);

            try
            {
                using (Stream ftps = await ftpReq.GetRequestStreamAsync())
                {
                    int offset = 0;
                    while (bytesToSend > 0)
                    {
                        int chunk = (bytesToSend > 4096) ? 4096 : bytesToSend;
                        await ftps.WriteAsync(fileContents, offset, chunk);

                        bytesToSend -= chunk;
                        offset += chunk;
                        progress?.Report(chunk);
                    }
                }
            }
            catch
            {
                return false;
            }
            using (WebResponse response = await ftpReq.GetResponseAsync())
            {
                response.Close();
            }
            return true;
        }

        /// <summary>
        /// Lines are joined with "\n" and no trailing newline, then encoded as UTF-8 without a byte
        /// order mark.
        /// </summary>
        public async Task<bool> UploadTextFileContentsAsync(string destinationFileName, string[] fileContents, IProgress<int> progress) {
            if (!Ready || fileContents == null || string.IsNullOrWhiteSpace(destinationFileName))
                return false;

            string fileString = string.Join("\n", fileContents);
            return await UploadFileContentsAsync(destinationFileName, System.Text.Encoding.UTF8.GetBytes(fileString), progress);
        }

        /// <summary>
        /// Unlike the other operations there is no catch, so a failed delete faults the returned
        /// task instead of returning false.
        /// </summary>
        public async Task<bool> DeleteFileAsync(string fileName) {
            if (!Ready)
                return false;

            var ftpReq = (FtpWebRequest)WebRequest.Create(ftpDescriptor_.ResolvedUri + "/" + fileName);
            {
                ftpReq.Method = WebRequestMethods.Ftp.DeleteFile;
                ftpReq.KeepAlive = false;
                ftpReq.Credentials = new NetworkCredential(MKWRAPPER_FTP_USER, MKWRAPPER_FTP_PASS);

                using (FtpWebResponse response = (FtpWebResponse)await ftpReq.GetResponseAsync())
                {
                    response.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by both upload methods; ContentLength is declared up front and must equal the
        /// number of bytes the caller then writes.
        /// </summary>
        private FtpWebRequest BuildUploadRequest(string uploadFileName, long length) {
            var ftpReq = (FtpWebRequest)WebRequest.Create(ftpDescriptor_.ResolvedUri + "/" + uploadFileName);

            ftpReq.Method = WebRequestMethods.Ftp.UploadFile;
            ftpReq.UseBinary = true;
            ftpReq.KeepAlive = false;

            ftpReq.ContentLength = length;
            ftpReq.Credentials = new NetworkCredential(MKWRAPPER_FTP_USER, MKWRAPPER_FTP_PASS);

            return ftpReq;
        }

        /// <summary>
        /// Only Add and Remove of a "file" service matter; other change reasons leave the stored
        /// descriptor as it is. A second Add replaces the descriptor, and a Remove clears it even
        /// if another file service is still listed.
        /// </summary>
        private void ServiceList_Changed(IChangeSet<ServiceDescriptor, string> changeset) {
            foreach (var change in changeset)
            {
                if (change.Reason == ChangeReason.Add)
                {
                    if (change.Current.Type == REMOTE_FILE_SERVICE_TYPE)
                    {
                        ftpDescriptor_ = change.Current;
                        Ready = true;
                    }
                }
                else if (change.Reason == ChangeReason.Remove)
                {
                    if (change.Current.Type == REMOTE_FILE_SERVICE_TYPE) {
                        Ready = false;
                        ftpDescriptor_ = null;
                    }
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposed_) {
                if (disposing) {
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
