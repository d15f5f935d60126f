/*
 * Runs a console walkthrough of one FtpClient: a plain upload, an async upload, and an async
 * upload stopped past ten percent and then resumed, followed by the same three steps for download.
 * Main wires four event handlers once, then adds and removes a stop handler around each resume
 * demo. The static resetEvent is the only state shared with the handlers: Main creates a fresh
 * unsignalled event before each async call and blocks on WaitOne until a completion or stop
 * handler sets it. The progress handlers move the cursor up after each line so progress redraws in
 * place, and the completion handlers move it back down.
 */
namespace DemoConsole
{
    using System;
    using System.Threading;

    using OpenDotNetFtpLib;

    class Program
    {
        /// <summary>
        /// Shared by Main and the completion and stop handlers; it stays null through the first
        /// plain upload, so the handlers' null checks skip Set there, and Main replaces it with a
        /// new unsignalled event before each wait.
        /// </summary>
        static ManualResetEvent resetEvent = null;

        /// <summary>
        /// Runs the demos strictly in order: the downloads read the remote file the uploads wrote,
        /// and each resume call follows an aborted transfer of the same file.
        /// </summary>
        static void Main(string[] args)
        {
            Console.WriteLine("------------------------------------------------------");
            Console.WriteLine("DotNetFtpLib consolen application demo");
            Console.WriteLine("URL: http://projects.example/ftplib/");
            Console.WriteLine("Email: info@demo.example");
            Console.WriteLine();
            Console.WriteLine("RECOMMENDED USAGE:");
            Console.WriteLine("only change:");
            Console.WriteLine("ftpClient.Host = \"myFtpServer\";");
            Console.WriteLine("ftpClient.UserName = \"myUserName\";");
            Console.WriteLine("ftpClient.Password = \"myPassword\";");
            Console.WriteLine("ftpClient.Port = 21;");
            Console.WriteLine();
            Console.WriteLine("in this case the file uploadFile.zip (400 MBytes) is uploaded");
            Console.WriteLine("to your ftp-server (/DotNetFtpLib/Demo/dotNetFtpLibFile.zip)");
            Console.WriteLine("afterwards the file dotNetFtpLibFile.zip");
            Console.WriteLine("will be downloaded to your application directory with");
            Console.WriteLine("the name downloadedFile.zip");
            Console.WriteLine("------------------------------------------------------");
            Console.WriteLine();
            
            // One client serves every demo, so the handlers attached below stay attached for all
            // later transfers and every upload and download prints progress and completion.
            FtpClient ftpClient = new FtpClient();

            ftpClient.UploadProgressChanged += new EventHandler<UploadProgressChangedLibArgs>(ftpClient_UploadProgressChanged);
            ftpClient.UploadFileCompleted += new EventHandler<UploadFileCompletedEventLibArgs>(ftpClient_UploadFileCompleted);

            ftpClient.DownloadProgressChanged += new EventHandler<DownloadProgressChangedLibArgs>(ftpClient_DownloadProgressChanged);
            ftpClient.DownloadFileCompleted += new EventHandler<DownloadFileCompletedEventLibArgs>(ftpClient_DownloadFileCompleted);

            // These four settings are read by the later transfer calls; the banner tells users to
            // change only them.
            ftpClient.Host = "myFtpServer";
            ftpClient.UserName = "myUserName";
            ftpClient.Password = "myPassword";
            ftpClient.Port = 21;

            String localDirectory = "";
            String localFileName = "uploadFile.zip";

            String remoteDirectory = "/DotNetFtpLib/Demo";
            String remoteFileName = "dotNetFtpLibFile.zip";

            String downloadFileName = "downloadedFile.zip";

            // Printed in the status lines in place of ftpClient.Password so the real value is not
            // written to the console.
            String maskedPassword = "****";

            
            Console.WriteLine();
            Console.WriteLine("DEMO SYNCHORON UPLOAD");
            Console.WriteLine("Starting upload IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);

            // No WaitOne follows this call, unlike the async calls below, and resetEvent is still
            // null here, so the completion handler prints its lines without signalling anything.
            ftpClient.Upload(localDirectory, localFileName, remoteDirectory, remoteFileName);

            // Created before UploadAsync so that a handler firing quickly already finds an event
            // to set; creating it after the call could let Set be skipped on the null field and
            // leave WaitOne blocked.
            resetEvent = new ManualResetEvent(false);

            Console.WriteLine();
            Console.WriteLine("DEMO ASYNCHORON UPLOAD");
            Console.WriteLine("Starting upload IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);

            ftpClient.UploadAsync(localDirectory, localFileName, remoteDirectory, remoteFileName);

            // Blocks Main until the upload completion handler sets the event.
            resetEvent.WaitOne();

            resetEvent = new ManualResetEvent(false);
            // Added alongside the normal progress handler, so both run for each progress event of
            // the next upload, and the wait below can end as soon as the stop handler sets the
            // event.
            ftpClient.UploadProgressChanged += new EventHandler<UploadProgressChangedLibArgs>(StoppUploadingAfter10Procent);
            
            Console.WriteLine();
            Console.WriteLine("DEMO ASYNCHORON UPLOAD RESUME");
            Console.WriteLine("Starting upload IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);            

            ftpClient.UploadAsync(localDirectory, localFileName, remoteDirectory, remoteFileName);
            resetEvent.WaitOne();

            // A new delegate built from the same static method compares equal to the one added, so
            // -= removes it; without this the resume upload would trigger the stop again once
            // Procent exceeds 10.
            ftpClient.UploadProgressChanged -= new EventHandler<UploadProgressChangedLibArgs>(StoppUploadingAfter10Procent);

            // A ManualResetEvent stays set until reset, so reusing the signalled one would let the
            // next WaitOne return at once.
            resetEvent = new ManualResetEvent(false);

            Console.WriteLine("Resume upload..");
            ftpClient.UploadResumeAsync(localDirectory, localFileName, remoteDirectory, remoteFileName);

            resetEvent.WaitOne();

            Console.WriteLine();
            Console.WriteLine("DEMO SYNCHORON DOWNLOAD");
            Console.WriteLine("Starting download IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);

            // Like the plain upload, no wait follows; resetEvent still holds the event from the
            // resume upload, and Main replaces it right after.
            ftpClient.Download(localDirectory, downloadFileName, remoteDirectory, remoteFileName);

            resetEvent = new ManualResetEvent(false);

            Console.WriteLine();
            Console.WriteLine("DEMO ASYNCHORON DOWNLOAD");
            Console.WriteLine("Starting download IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);

            ftpClient.DownloadAsync(localDirectory, downloadFileName, remoteDirectory, remoteFileName);
            
            resetEvent.WaitOne();

            resetEvent = new ManualResetEvent(false);
            // Same pattern as the upload resume demo: the stop handler joins the normal download
            // progress handler for this one transfer.
            ftpClient.DownloadProgressChanged += new EventHandler<DownloadProgressChangedLibArgs>(StoppDownloadingAfter10Procent);

            Console.WriteLine();
            Console.WriteLine("DEMO ASYNCHORON DOWNLOAD RESUME");
            Console.WriteLine("Starting download IP:{0} Port:{1} User:{2} Password:{3}", ftpClient.Host, ftpClient.Port, ftpClient.UserName, maskedPassword);
            Console.WriteLine(" remoteDirectory:{0} RemoteFileName:{1}", remoteDirectory, remoteFileName);            

            ftpClient.DownloadAsync(localDirectory, downloadFileName, remoteDirectory, remoteFileName);
            resetEvent.WaitOne();

            // Removed before the resume so DownloadResumeAsync can run past ten percent without
            // being aborted again.
            ftpClient.DownloadProgressChanged -= new EventHandler<DownloadProgressChangedLibArgs>(StoppDownloadingAfter10Procent);

            resetEvent = new ManualResetEvent(false);

            Console.WriteLine("Resume download..");
            ftpClient.DownloadResumeAsync(localDirectory, downloadFileName, remoteDirectory, remoteFileName);

            resetEvent.WaitOne();

            Console.WriteLine();
            Console.WriteLine("Press any key to exit application");
            Console.ReadKey();
        }

        #region Upload Events

        /// <summary>
        /// Is called when uploading with progress or when directory proof or creating ftp operation is processed
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">UploadProgressChangedLibArgs</param>
        static void ftpClient_UploadProgressChanged(object sender, UploadProgressChangedLibArgs e)
        {            
            // DirectoryProofing and CreatingDirectory report steps before data moves; every other
            // state is treated as a byte-progress report.
            switch (e.TransmissionState)
            {
                case TransmissionState.DirectoryProofing:
                    Console.WriteLine("Proofing directory exits..");
                break;
                case TransmissionState.CreatingDirectory:
                    Console.WriteLine("Creating (sub)directory..");
                break;
                default:
                    Console.WriteLine("Uploading {0} bytes of {1} bytes procent {2}% of 100%", e.BytesSent, e.TotalBytesToSend, e.Procent);
                    // Moving the cursor back up makes the next progress line overwrite this one,
                    // so the count updates on a single console line.
                    Console.CursorTop--;
                break;
            }
        }

        /// <summary>
        /// Is called when uploading is completed successfully, aborted or an exception is occured
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">UploadFileCompletedEventLibArgs</param>
        static void ftpClient_UploadFileCompleted(object sender, UploadFileCompletedEventLibArgs e)
        {            
            // Steps below the last progress line, where the progress handler left the cursor, so
            // the completion text does not overwrite it.
            Console.CursorTop++;
            Console.WriteLine("Upload completed");
            Console.WriteLine("FtpState: {0}", e.TransmissionState);

            // resetEvent is null during the first plain upload, so the check avoids a
            // NullReferenceException there; in the async demos Set releases Main's WaitOne.
            if(resetEvent != null)
                resetEvent.Set();
        }
        #endregion

        #region Upload Stopp
        /// <summary>
        /// Is called when uploading with progress is processed.
        /// </summary>        
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">UploadProgressChangedLibArgs</param>
        static void StoppUploadingAfter10Procent(object sender, UploadProgressChangedLibArgs e)
        {            
            /****************************************
            * This method is testing the upload resume
            * with the DotNetFtpLib.
            * After uploading 10% of the file.
            * The upload aborts
            * Afterwards an upload resume is called
            **************************************/
            if (e.Procent > 10)
            {
                // Procent must exceed 10, so a report of exactly 10 keeps transferring and 11
                // triggers the stop; the handler stays subscribed until Main removes it, so later
                // reports above 10 run this block again.
                Console.CursorTop++;
                Console.WriteLine("Stopping ftp transfer..");

                // The client is taken from sender because this static handler cannot reach Main's
                // local variable.
                FtpClient ftpClient = sender as FtpClient;

                // Set runs before Abort, so Main's WaitOne may return and continue while Abort is
                // still executing.
                if(resetEvent != null)
                    resetEvent.Set();

                //aborting upload after 10% of the file
                ftpClient.Abort();
            }
        }
        #endregion
        
        #region Download Events
        /// <summary>
        /// Is called when downloading with progress is processed.        
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">DownloadProgressChangedLibArgs</param>
        static void ftpClient_DownloadProgressChanged(object sender, DownloadProgressChangedLibArgs e)
        {
            // Same single-line redraw as the upload progress handler, without the directory
            // states.
            Console.WriteLine("Downloading {0} bytes of {1} bytes procent {2}% of 100%", e.BytesReceived, e.TotalBytesReceived, e.Procent);
            Console.CursorTop--;
        }

        /// <summary>
        /// Is called when downloading is completed successfully, aborted or an exception is occured
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">DownloadFileCompletedEventLibArgs</param>
        static void ftpClient_DownloadFileCompleted(object sender, DownloadFileCompletedEventLibArgs e)
        {   
            // Moves past the redrawn progress line before printing, mirroring the upload
            // completion handler.
            Console.CursorTop++;
            Console.WriteLine("Download completed");
            Console.WriteLine("FtpState: {0}", e.TransmissionState);

            // Releases Main's WaitOne in the async download demos.
            if(resetEvent != null)
                resetEvent.Set();
        }
        #endregion

        #region Download Stopp
        /// <summary>
        /// Is called when downloading with progress is processed.        
        /// </summary>
        /// <param name="sender">object that fired the event</param>
        /// <param name="e">DownloadProgressChangedLibArgs</param>
        static void StoppDownloadingAfter10Procent(object sender, DownloadProgressChangedLibArgs e)
        {
            /****************************************
            * This method is testing the download resume
            * with the DotNetFtpLib.
            * After downloading 10% of the file.
            * The download aborts
            * Afterwards a download resume is called
            **************************************/
            if (e.Procent > 10)
            {
                // Triggers once Procent passes 10, for example at 11 but not at 10, like the
                // upload stop handler.
                Console.CursorTop++;
                Console.WriteLine("Stopping ftp transfer..");

                // Casts sender to reach the client's Abort from this static handler.
                FtpClient ftpClient = sender as FtpClient;

                // The event is set before Abort, as in the upload stop handler, so Main can move
                // on to the resume call before the abort returns.
                if(resetEvent != null)
                    resetEvent.Set();

                //aborting download after 10% of the file
                ftpClient.Abort();
            }
        }
        #endregion
    }
}
