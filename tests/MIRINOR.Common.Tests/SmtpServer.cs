/*
 * Runs an SMTP server as a child Python process for tests and reads back attachments from the mail
 * it stores. The constructor starts the process and polls the port until it accepts a connection.
 * Attachments scans the stored message files, and Dispose kills the process and deletes its
 * temporary folder.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace MIRINOR.Common.Tests
{
    // Debian's aiosmtpd (python3-aiosmtpd) on a free 127.0.0.1 port, keeping what it receives in a Maildir.
    public class SmtpServer : IDisposable
    {
        public readonly int Port = MIRINOR.Stubs.Servers.StubHttpServer.FreePort();
        /// <summary>
        /// The Maildir sits inside a new temporary folder, so Dispose can delete that parent folder
        /// whole.
        /// </summary>
        private readonly string maildir = Path.Combine(Directory.CreateTempSubdirectory("smtp").FullName, "mail");
        private readonly Process process;

        public SmtpServer()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m aiosmtpd -n -l 127.0.0.1:{Port} -c aiosmtpd.handlers.Mailbox {maildir}") { RedirectStandardError = true });
            // It tries up to 100 connections 100 ms apart, about ten seconds, then fails with the
            // server's error output.
            for (var i = 0; i < 100; i++)
            {
                try { using var c = new TcpClient("127.0.0.1", Port); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("aiosmtpd did not start: " + process.StandardError.ReadToEnd());
        }

        // The decoded text of each attachment of that name in the messages received.
        public List<string> Attachments(string name)
        {
            var dir = Path.Combine(maildir, "new");
            // The pattern finds the header line that names the file and skips further header lines
            // up to the blank line. It then captures the base64 body and decodes it as UTF-8. With
            // no mail received the new folder is absent and the list is empty.
            return !Directory.Exists(dir) ? new List<string>() : Directory.GetFiles(dir)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "name=" + Regex.Escape(name) + "\r?\n(?:.+\r?\n)*\r?\n([A-Za-z0-9+/=\r\n]+)"))
                .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value.Trim())))
                .ToList();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Path.GetDirectoryName(maildir), true);
        }
    }
}
