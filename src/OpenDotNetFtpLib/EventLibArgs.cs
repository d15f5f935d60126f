namespace OpenDotNetFtpLib
{
    using System;

    #region Upload

    /// <summary>
    /// Arguments of the FtpClient.UploadProgressChanged event
    /// </summary>
    public class UploadProgressChangedLibArgs : EventArgs
    {
        /// <summary>
        /// Directory proofing, directory creating or uploading
        /// </summary>
        public TransmissionState TransmissionState { get; set; }

        /// <summary>
        /// Bytes of the local file that are on the server
        /// </summary>
        public Int64 BytesSent { get; set; }

        /// <summary>
        /// Length of the local file
        /// </summary>
        public Int64 TotalBytesToSend { get; set; }

        /// <summary>
        /// Percent of the local file that is on the server (0 to 100)
        /// </summary>
        public Int32 Procent { get; set; }
    }

    /// <summary>
    /// Arguments of the FtpClient.UploadFileCompleted event
    /// </summary>
    public class UploadFileCompletedEventLibArgs : EventArgs
    {
        /// <summary>
        /// Completed or Failed
        /// </summary>
        public TransmissionState TransmissionState { get; set; }
    }
    #endregion

    #region Download

    /// <summary>
    /// Arguments of the FtpClient.DownloadProgressChanged event
    /// </summary>
    public class DownloadProgressChangedLibArgs : EventArgs
    {
        /// <summary>
        /// Bytes of the remote file that are in the local file
        /// </summary>
        public Int64 BytesReceived { get; set; }

        /// <summary>
        /// Size of the remote file
        /// </summary>
        public Int64 TotalBytesReceived { get; set; }

        /// <summary>
        /// Percent of the remote file that is in the local file (0 to 100)
        /// </summary>
        public Int32 Procent { get; set; }
    }

    /// <summary>
    /// Arguments of the FtpClient.DownloadFileCompleted event
    /// </summary>
    public class DownloadFileCompletedEventLibArgs : EventArgs
    {
        /// <summary>
        /// Completed or Failed
        /// </summary>
        public TransmissionState TransmissionState { get; set; }
    }
    #endregion
}
