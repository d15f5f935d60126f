namespace OpenDotNetFtpLib
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>
    /// Ftp client (binary, passive) that uploads and downloads files block by block, with progress, abort and resume
    /// </summary>
    public class FtpClient
    {
        /// <summary>
        /// Abort takes effect only between blocks, and progress is raised once per block; a 1 MiB
        /// file gives 16 events of 64 KiB.
        /// </summary>
        const Int32 BlockSize = 65536;

        /// <summary>
        /// Held for the whole of a transfer, so a second transfer waits until the first has
        /// returned.
        /// </summary>
        readonly Object transferLock = new Object();
        /// <summary>
        /// Set from any thread by Abort and read by the transfer thread between blocks.
        /// </summary>
        volatile Boolean aborted;

        #region Properties

        /// <summary>
        /// Host name or address of the ftp server
        /// </summary>
        public String Host { get; set; }

        /// <summary>
        /// User name of the ftp login
        /// </summary>
        public String UserName { get; set; }

        /// <summary>
        /// Password of the ftp login
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// Port of the ftp server
        /// </summary>
        public Int32 Port { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Is raised while the remote directory is proofed or created, and after each uploaded block
        /// </summary>
        public event EventHandler<UploadProgressChangedLibArgs> UploadProgressChanged;

        /// <summary>
        /// Is raised when an upload that was not aborted has ended
        /// </summary>
        public event EventHandler<UploadFileCompletedEventLibArgs> UploadFileCompleted;

        /// <summary>
        /// Is raised after each downloaded block
        /// </summary>
        public event EventHandler<DownloadProgressChangedLibArgs> DownloadProgressChanged;

        /// <summary>
        /// Is raised when a download that was not aborted has ended
        /// </summary>
        public event EventHandler<DownloadFileCompletedEventLibArgs> DownloadFileCompleted;
        #endregion

        #region Upload

        /// <summary>
        /// Uploads the local file, creating the remote directory where it is missing
        /// </summary>
        public void Upload(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            Upload(localDirectory, localFileName, remoteDirectory, remoteFileName, false);
        }

        /// <summary>
        /// Uploads the local file on another thread and returns at once
        /// </summary>
        public void UploadAsync(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            new Thread(() => Upload(localDirectory, localFileName, remoteDirectory, remoteFileName, false)).Start();
        }

        /// <summary>
        /// Appends the part of the local file that the remote file lacks, on another thread, and returns at once
        /// </summary>
        public void UploadResumeAsync(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            new Thread(() => Upload(localDirectory, localFileName, remoteDirectory, remoteFileName, true)).Start();
        }

        void Upload(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName, Boolean resume)
        {
            Transfer(() =>
            {
                using (FileStream localStream = File.OpenRead(Path.Combine(localDirectory, localFileName)))
                {
                    OnUploadProgressChanged(TransmissionState.DirectoryProofing, 0, localStream.Length);
                    if (!DirectoryExists(remoteDirectory))
                    {
                        OnUploadProgressChanged(TransmissionState.CreatingDirectory, 0, localStream.Length);
                        // Builds each prefix in order, so parents are created before children;
                        // "/upload/nested" checks "/upload", then "/upload/nested".
                        String directory = "";
                        // RemoveEmptyEntries drops leading and doubled slashes; an empty
                        // remoteDirectory yields no parts.
                        foreach (String part in remoteDirectory.Split('/', StringSplitOptions.RemoveEmptyEntries))
                        {
                            directory += "/" + part;
                            if (!DirectoryExists(directory))
                                CreateRequest(directory, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close();
                        }
                    }

                    // With an empty remoteDirectory this is "/name", which CreateRequest trims to
                    // a path at the login root.
                    String remotePath = remoteDirectory + "/" + remoteFileName;
                    // On resume only the tail the server lacks is sent; a remote size of 131072
                    // starts reading at byte 131072.
                    localStream.Position = resume ? GetFileSize(remotePath) : 0;
                    FtpWebRequest request = CreateRequest(remotePath, resume ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile);
                    using (Stream requestStream = request.GetRequestStream())
                        Copy(localStream, requestStream, () => OnUploadProgressChanged(TransmissionState.Uploading, localStream.Position, localStream.Length));
                    // The upload's end and any server error arrive only with this response, after
                    // the request stream is closed.
                    request.GetResponse().Close();
                }
            }, state => UploadFileCompleted?.Invoke(this, new UploadFileCompletedEventLibArgs { TransmissionState = state }));
        }

        void OnUploadProgressChanged(TransmissionState state, Int64 bytesSent, Int64 totalBytesToSend)
        {
            // Math.Max keeps an empty file from dividing by zero, giving 0 percent; 524288 of
            // 1048576 gives 50.
            UploadProgressChanged?.Invoke(this, new UploadProgressChangedLibArgs { TransmissionState = state, BytesSent = bytesSent, TotalBytesToSend = totalBytesToSend, Procent = (Int32)(bytesSent * 100 / Math.Max(totalBytesToSend, 1)) });
        }
        #endregion

        #region Download

        /// <summary>
        /// Downloads the remote file into the local file, which is created or overwritten
        /// </summary>
        public void Download(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            Download(localDirectory, localFileName, remoteDirectory, remoteFileName, false);
        }

        /// <summary>
        /// Downloads the remote file on another thread and returns at once
        /// </summary>
        public void DownloadAsync(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            new Thread(() => Download(localDirectory, localFileName, remoteDirectory, remoteFileName, false)).Start();
        }

        /// <summary>
        /// Appends the part of the remote file that the local file lacks, on another thread, and returns at once
        /// </summary>
        public void DownloadResumeAsync(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName)
        {
            new Thread(() => Download(localDirectory, localFileName, remoteDirectory, remoteFileName, true)).Start();
        }

        void Download(String localDirectory, String localFileName, String remoteDirectory, String remoteFileName, Boolean resume)
        {
            Transfer(() =>
            {
                String remotePath = remoteDirectory + "/" + remoteFileName;
                // Fetched before the local file is opened, because every progress event reports
                // it.
                Int64 totalBytes = GetFileSize(remotePath);
                // Append keeps the bytes of an earlier run; Create truncates a longer existing
                // file.
                using (FileStream localStream = new FileStream(Path.Combine(localDirectory, localFileName), resume ? FileMode.Append : FileMode.Create))
                {
                    FtpWebRequest request = CreateRequest(remotePath, WebRequestMethods.Ftp.DownloadFile);
                    // The server starts sending at this offset; it is 0 after Create truncates the
                    // file.
                    request.ContentOffset = localStream.Length;
                    using (WebResponse response = request.GetResponse())
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // BytesReceived is the local file length, so on resume it includes the
                        // bytes from the earlier run.
                        Copy(responseStream, localStream, () => DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedLibArgs { BytesReceived = localStream.Length, TotalBytesReceived = totalBytes, Procent = (Int32)(localStream.Length * 100 / totalBytes) }));
                        // Ends the request instead of leaving the rest of the file unread when the
                        // response is disposed.
                        if (aborted)
                            request.Abort();
                    }
                }
            }, state => DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedEventLibArgs { TransmissionState = state }));
        }
        #endregion

        #region Abort

        /// <summary>
        /// Ends the running transfer after the block in hand; the part already transferred stays for a resume
        /// </summary>
        public void Abort()
        {
            // Only sets the flag; Transfer clears it when the next transfer starts, so an Abort
            // with no transfer running has no effect.
            aborted = true;
        }
        #endregion

        #region Transfer

        //runs one transfer at a time, starting without the abort of the one before,
        //and reports its end state unless it was aborted
        void Transfer(Action transfer, Action<TransmissionState> completed)
        {
            lock (transferLock)
            {
                // Cleared inside the lock, after the aborted transfer has returned, so it cannot
                // cancel the transfer that follows.
                aborted = false;
                TransmissionState state = TransmissionState.Failed;
                try
                {
                    // Any exception, including a missing local file, leaves the state Failed.
                    transfer();
                    state = TransmissionState.Completed;
                }
                catch (Exception)
                {
                    //the failed state is reported through the completed event
                }

                // An aborted transfer raises no completed event, even though Copy returned
                // normally.
                if (!aborted)
                    completed(state);
            }
        }

        void Copy(Stream source, Stream target, Action blockCopied)
        {
            Byte[] buffer = new Byte[BlockSize];
            Int32 count;
            // The flag is checked before each read, so at most the block in hand is written after
            // Abort.
            while (!aborted && (count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, count);
                // Raised after Write, so stream positions and lengths already include this block.
                blockCopied();
            }
        }
        #endregion

        #region Ftp Requests

        FtpWebRequest CreateRequest(String remotePath, String method)
        {
            // The leading slash is trimmed, so "/a/b" and "a/b" give the same URI.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(String.Format("ftp://{0}:{1}/{2}", Host, Port, remotePath.TrimStart('/')));
            request.Credentials = new NetworkCredential(UserName, Password);
            request.Method = method;
            return request;
        }

        Boolean DirectoryExists(String remoteDirectory)
        {
            try
            {
                // The trailing slash makes the listing target the directory; any WebException
                // counts as missing.
                CreateRequest(remoteDirectory + "/", WebRequestMethods.Ftp.ListDirectory).GetResponse().Close();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        Int64 GetFileSize(String remotePath)
        {
            using (WebResponse response = CreateRequest(remotePath, WebRequestMethods.Ftp.GetFileSize).GetResponse())
                return response.ContentLength;
        }
        #endregion
    }
}
