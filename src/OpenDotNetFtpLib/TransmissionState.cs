namespace OpenDotNetFtpLib
{
    /// <summary>
    /// State of an ftp transfer, reported by the progress and completed events
    /// </summary>
    public enum TransmissionState
    {
        /// <summary>
        /// First three are upload progress stages; Completed and Failed end transfers.
        /// </summary>
        DirectoryProofing,
        CreatingDirectory,
        Uploading,
        Completed,
        Failed
    }
}
