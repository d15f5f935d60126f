/*
 * Runs FtpClient end to end against a local server process. FtpServerFixture picks a free loopback
 * port, starts the script with that port and a new temporary root, and waits until it accepts
 * connections; xUnit shares it across the class's tests. Each test gets a new FtpClientTests
 * instance, which rewrites local.bin. The root is both the local folder and the remote root, so a
 * remote path such as "upload/nested/remote.bin" can be read back as a local file. Completed
 * events feed a list and an AutoResetEvent so async tests can wait for the end state.
 */
namespace OpenDotNetFtpLib.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using Xunit;

    using static OpenDotNetFtpLib.TransmissionState;

    /// <summary>
    /// Starts stubs/ftpserver.py on a free loopback port with a fresh temporary folder, and stops it after
    /// </summary>
    public class FtpServerFixture : IDisposable
    {
        readonly Process server;

        public Int32 Port { get; }

        public String RootDirectory { get; } = Directory.CreateTempSubdirectory("ftproot").FullName;

        public FtpServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port; the listener is stopped so the server can bind
            // that same port.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            String script = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/ftpserver.py");
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3") { ArgumentList = { script, Port.ToString(), RootDirectory }, RedirectStandardError = true });
            // Reading stderr asynchronously keeps the redirected pipe drained while the server
            // runs.
            server.BeginErrorReadLine();

            // Up to 101 connection attempts, 100 ms apart: once attempt reaches 100 the filter is
            // false, the SocketException escapes and the fixture fails to build.
            for (Int32 attempt = 0; ; attempt++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Dispose();
                    return;
                }
                catch (SocketException) when (attempt < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // The server is stopped before its root folder is deleted.
            server.Kill();
            Directory.Delete(RootDirectory, true);
        }
    }

    /// <summary>
    /// The demo's jobs against stubs/ftpserver.py; local and remote files share the server's folder
    /// </summary>
    public class FtpClientTests : IClassFixture<FtpServerFixture>
    {
        readonly String folder;
        /// <summary>
        /// 1 &lt;&lt; 20 = 1,048,576 bytes, which is 16 of the client's 65,536-byte blocks;
        /// Random(1) gives the same bytes on every run.
        /// </summary>
        readonly Byte[] content = new Byte[1 << 20];
        readonly FtpClient ftpClient;
        readonly List<TransmissionState> completedStates = new List<TransmissionState>();
        readonly AutoResetEvent completed = new AutoResetEvent(false);

        public FtpClientTests(FtpServerFixture server)
        {
            folder = server.RootDirectory;
            new Random(1).NextBytes(content);
            File.WriteAllBytes(Path.Combine(folder, "local.bin"), content);

            ftpClient = new FtpClient { Host = "127.0.0.1", UserName = "myUserName", Password = "myPassword", Port = server.Port };
            ftpClient.UploadFileCompleted += (sender, e) => { completedStates.Add(e.TransmissionState); completed.Set(); };
            ftpClient.DownloadFileCompleted += (sender, e) => { completedStates.Add(e.TransmissionState); completed.Set(); };
        }

        void AssertCompleted(String fileName)
        {
            // Waits up to 30 seconds, then requires exactly one Completed report and a
            // byte-for-byte match of the target file.
            Assert.True(completed.WaitOne(30000));
            Assert.Equal(new[] { Completed }, completedStates);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, fileName)));
        }

        #region Upload

        [Fact]
        public void Upload_CreatesMissingDirectories()
        {
            List<TransmissionState> states = new List<TransmissionState>();
            // Keeps each state once, in order of first appearance, so the many Uploading reports
            // become one entry.
            ftpClient.UploadProgressChanged += (sender, e) => { if (!states.Contains(e.TransmissionState)) states.Add(e.TransmissionState); };

            // Upload is synchronous, so all its events have fired before it returns.
            ftpClient.Upload(folder, "local.bin", "/upload/nested", "remote.bin");

            Assert.Equal(new[] { DirectoryProofing, CreatingDirectory, Uploading }, states);
            AssertCompleted("upload/nested/remote.bin");
        }

        [Fact]
        public void Upload_MissingLocalFile_CompletesFailed()
        {
            // File.OpenRead throws inside Transfer, which turns the exception into one synchronous
            // Failed report and no wait is needed.
            ftpClient.Upload(folder, "missing.bin", "", "remote.bin");

            Assert.Equal(new[] { Failed }, completedStates);
        }

        [Fact]
        public void UploadAsync()
        {
            ftpClient.UploadAsync(folder, "local.bin", "", "uploadAsync.bin");

            AssertCompleted("uploadAsync.bin");
        }

        [Fact]
        public void Abort_ThenUploadResumeAsync()
        {
            //as in the demo, the resume starts before Abort is called: it must wait for the aborted transfer,
            //whose thread raises no more progress once aborted
            ManualResetEvent stopped = new ManualResetEvent(false);
            Boolean abortReturned = false, resumedAfterAbort = false;
            Thread abortedThread = null;
            // Procent first passes 10 after two blocks: 131,072 * 100 / 1,048,576 = 12. The 200 ms
            // sleep keeps the first transfer holding its lock while the test starts the resume, so
            // the resume queues behind it.
            EventHandler<UploadProgressChangedLibArgs> stop = (sender, e) => { if (e.Procent > 10) { abortedThread = Thread.CurrentThread; stopped.Set(); Thread.Sleep(200); ((FtpClient)sender).Abort(); abortReturned = true; } };
            ftpClient.UploadProgressChanged += stop;
            ftpClient.UploadAsync(folder, "local.bin", "", "uploadResume.bin");
            Assert.True(stopped.WaitOne(30000));
            ftpClient.UploadProgressChanged -= stop;

            Int64 firstBytesSent = 0;
            // Reports from the aborted thread are skipped. The resume's DirectoryProofing report
            // has BytesSent 0, which leaves firstBytesSent at zero, so its first Uploading report
            // is the one kept.
            ftpClient.UploadProgressChanged += (sender, e) => { if (Thread.CurrentThread != abortedThread && firstBytesSent == 0) { firstBytesSent = e.BytesSent; resumedAfterAbort = abortReturned; } };
            ftpClient.UploadResumeAsync(folder, "local.bin", "", "uploadResume.bin");

            AssertCompleted("uploadResume.bin");
            // A resume from offset zero would report 65,536 after its first block, below
            // content.Length / 10 = 104,857, so a larger value shows the append began past the
            // aborted part.
            Assert.True(resumedAfterAbort && firstBytesSent > content.Length / 10);
        }
        #endregion

        #region Download

        [Fact]
        public void Download_OverwritesLocalFile()
        {
            // A zero-filled file twice as long as content; the final match holds only if
            // FileMode.Create truncates it.
            File.WriteAllBytes(Path.Combine(folder, "download.bin"), new Byte[content.Length * 2]);

            ftpClient.Download(folder, "download.bin", "", "local.bin");

            AssertCompleted("download.bin");
        }

        [Fact]
        public void DownloadAsync()
        {
            ftpClient.DownloadAsync(folder, "downloadAsync.bin", "", "local.bin");

            AssertCompleted("downloadAsync.bin");
        }

        [Fact]
        public void Abort_ThenDownloadResumeAsync()
        {
            ManualResetEvent stopped = new ManualResetEvent(false);
            Boolean abortReturned = false, resumedAfterAbort = false;
            Thread abortedThread = null;
            EventHandler<DownloadProgressChangedLibArgs> stop = (sender, e) => { if (e.Procent > 10) { abortedThread = Thread.CurrentThread; stopped.Set(); Thread.Sleep(200); ((FtpClient)sender).Abort(); abortReturned = true; } };
            ftpClient.DownloadProgressChanged += stop;
            ftpClient.DownloadAsync(folder, "downloadResume.bin", "", "local.bin");
            Assert.True(stopped.WaitOne(30000));
            ftpClient.DownloadProgressChanged -= stop;

            Int64 firstBytesReceived = 0;
            // BytesReceived is the local file length, so the resume's first report includes the
            // bytes kept from the aborted download.
            ftpClient.DownloadProgressChanged += (sender, e) => { if (Thread.CurrentThread != abortedThread && firstBytesReceived == 0) { firstBytesReceived = e.BytesReceived; resumedAfterAbort = abortReturned; } };
            ftpClient.DownloadResumeAsync(folder, "downloadResume.bin", "", "local.bin");

            AssertCompleted("downloadResume.bin");
            // A restart from zero could reach at most 65,536 bytes in its first block, below the
            // 104,857 threshold.
            Assert.True(resumedAfterAbort && firstBytesReceived > content.Length / 10);
        }
        #endregion
    }
}
