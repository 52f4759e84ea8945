/*
 * Tests EmailExchange sending through SMTP and the mail TaskScheduler's queue. SmtpListener is a
 * one-session SMTP server on loopback with an OS-chosen port; it records the AUTH credentials,
 * RCPT recipients and DATA text that the asserts then inspect. The scheduler test holds the
 * scheduler with a job blocked on a gate, queues two more jobs, then opens the gate and checks
 * both ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data.Mail;
using Xunit;

namespace SelroLia.DOCs.Tests.Part017
{
    public class SendMessageTests
    {
        // The server sends a user's message through the account's SMTP server: the stored password
        // is decrypted for sign-in, To and Copy addresses become the recipients, an HTML body goes
        // out as HTML.
        [Fact]
        public void MessageGoesOutThroughSmtp()
        {
            using (var server = new SmtpListener())
            {
                // The SMTP password is passed as encrypted bytes from Encrypt, and the credentials
                // the listener records must show it decrypted.
                var exchange = new EmailExchange(
                    new IMapSettings { ServerName = "127.0.0.1", Login = "reader" },
                    new SmtpSettings
                    {
                        ServerName = "127.0.0.1",
                        Port = server.Port,
                        UseAuthentication = true,
                        AuthenticationAsIncomingMail = false,
                        AuthenticationType = "PLAIN",
                        Login = "sender",
                        Password = Encrypt("secret")
                    });

                var message = new MailMessage
                {
                    Subject = "Weekly report",
                    Body = "<p>Hello</p>",
                    BodyType = MailBodyType.Html,
                    From = new MailAddress { Name = "Sender <sender@example.test>", Type = MessageAddressType.From }
                };
                // Name holds a display name plus an address in angle brackets. The Copy entry
                // gives a bare address, yet both are expected in angle brackets at RCPT TO.
                message.Addresses.Add(new MailAddress { Name = "Ann <ann@example.test>", Type = MessageAddressType.To });
                message.Addresses.Add(new MailAddress { Name = "bob@example.test", Type = MessageAddressType.Copy });

                EmailError result = exchange.SendMessage(message);
                // Stop comes before Wait, and Wait allows up to 20 seconds for the session to end
                // after QUIT, so the recorded properties are complete before the asserts.
                exchange.Stop();
                server.Wait();

                Assert.Equal(EmailErrorType.None, result.ErrorType);
                // A PLAIN response is authorization identity, NUL, user name, NUL, password; here
                // the empty authorization identity gives the leading NUL.
                Assert.Equal("\0sender\0secret", server.Credentials);
                Assert.Equal(new[] { "<ann@example.test>", "<bob@example.test>" }, server.Recipients);
                Assert.Contains("Subject: Weekly report", server.Data);
                Assert.Contains("text/html", server.Data);
                Assert.Contains("<p>Hello</p>", server.Data);
            }
        }

        // A message with no To and no Copy address is not sent at all.
        [Fact]
        public void MessageWithoutRecipientsFails()
        {
            using (var server = new SmtpListener())
            {
                // No authentication is configured here, and no address of type To or Copy is added
                // below.
                var exchange = new EmailExchange(
                    new IMapSettings { ServerName = "127.0.0.1", Login = "reader" },
                    new SmtpSettings { ServerName = "127.0.0.1", Port = server.Port });

                var message = new MailMessage
                {
                    Subject = "Nobody",
                    Body = "text",
                    From = new MailAddress { Name = "sender@example.test", Type = MessageAddressType.From }
                };

                EmailError result = exchange.SendMessage(message);
                exchange.Stop();

                Assert.Equal(EmailErrorType.SendMessageFailed, result.ErrorType);
                // A null Data means the listener never received a DATA command.
                Assert.Null(server.Data);
            }
        }

        // Mail jobs wait in the scheduler's queue while another job runs; every queued job of the
        // same priority runs and its caller returns.
        [Fact]
        public void QueuedJobsOfEqualPriorityAllRun()
        {
            // Fully qualified, because System.Threading.Tasks is imported and also has a
            // TaskScheduler.
            var scheduler = new SelroLia.DOCs.Data.Mail.TaskScheduler();
            var started = new System.Threading.ManualResetEvent(false);
            var gate = new System.Threading.ManualResetEvent(false);
            int ran = 0;
            try
            {
                // This job signals that it started, then blocks on the gate, keeping the scheduler
                // busy while the next jobs arrive.
                Task.Run(() => scheduler.Run(new TaskItem { Arguments = new JobArgs(), Method = a => { started.Set(); gate.WaitOne(); } }));
                Assert.True(started.WaitOne(5000));

                var queued = new[]
                {
                    Task.Run(() => scheduler.Run(new TaskItem { Arguments = new JobArgs(), Method = a => System.Threading.Interlocked.Increment(ref ran) })),
                    Task.Run(() => scheduler.Run(new TaskItem { Arguments = new JobArgs(), Method = a => System.Threading.Interlocked.Increment(ref ran) }))
                };
                // The pause gives both queued tasks time to enter scheduler.Run while the first
                // job still holds the scheduler.
                System.Threading.Thread.Sleep(500);
                gate.Set();

                // Both callers must return within 5 seconds once the gate opens, and each job must
                // have counted once.
                Assert.True(Task.WaitAll(queued, 5000));
                Assert.Equal(2, ran);
            }
            finally
            {
                // The gate is set again here so that a failed assert does not leave the first job
                // blocked when the scheduler is disposed.
                gate.Set();
                scheduler.Dispose();
            }
        }

        private sealed class JobArgs : SelroLia.DOCs.Data.Mail.Messages.Args.EmailBaseArgs
        {
        }

        /// <summary>
        /// The password is encoded as UTF-16 (Encoding.Unicode) and encrypted with the factory's
        /// RC2 encryptor; TransformFinalBlock encrypts the whole buffer in one call.
        /// </summary>
        private static byte[] Encrypt(string password)
        {
            byte[] plain = Encoding.Unicode.GetBytes(password);
            using (var transform = RC2CryptoServiceProviderFactory.CreateEncryptor(""))
                return transform.TransformFinalBlock(plain, 0, plain.Length);
        }

        /// <summary>An SMTP server on 127.0.0.1 that takes one message and keeps what it was sent.</summary>
        private sealed class SmtpListener : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS choose a free port, which the constructor reads back from
            /// LocalEndpoint.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Task _session;

            public SmtpListener()
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                // The listener is already started, so a client connecting before Serve reaches
                // Accept is queued rather than refused.
                _session = Task.Run(Serve);
            }

            public int Port { get; }
            public string Credentials { get; private set; }
            public List<string> Recipients { get; } = new List<string>();
            public string Data { get; private set; }

            /// <summary>
            /// The assert fails if the session has not ended within 20 seconds.
            /// </summary>
            public void Wait() => Assert.True(_session.Wait(TimeSpan.FromSeconds(20)));

            private void Serve()
            {
                // Only one client is accepted; Serve ends after QUIT or when the client closes the
                // stream.
                using (TcpClient client = _listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 127.0.0.1 ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The first space-separated token, upper-cased invariantly, picks the
                        // reply.
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "EHLO")
                        {
                            // The 250- prefix marks a continued multi-line reply; the final 250
                            // line advertises AUTH PLAIN.
                            writer.WriteLine("250-127.0.0.1");
                            writer.WriteLine("250 AUTH PLAIN");
                        }
                        else if (verb == "AUTH")
                        {
                            // The initial response can come on the AUTH line itself as the third
                            // token. Otherwise an empty 334 challenge asks for it on the next
                            // line.
                            string[] parts = line.Split(' ');
                            string response = parts.Length > 2 ? parts[2] : null;
                            if (response == null)
                            {
                                writer.WriteLine("334 ");
                                response = reader.ReadLine();
                            }
                            Credentials = Encoding.UTF8.GetString(Convert.FromBase64String(response));
                            writer.WriteLine("235 2.7.0 Authentication successful");
                        }
                        else if (line.StartsWith("RCPT TO:", StringComparison.OrdinalIgnoreCase))
                        {
                            // Substring(8) drops the 8-character "RCPT TO:" prefix, so a line
                            // "RCPT TO: <x>" is recorded as "<x>".
                            Recipients.Add(line.Substring(8).Trim());
                            writer.WriteLine("250 OK");
                        }
                        else if (verb == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            // Body lines are collected until a line holding only ".", which ends
                            // the message.
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line);
                            Data = data.ToString();
                            writer.WriteLine("250 OK");
                        }
                        else if (verb == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            return;
                        }
                        else
                        {
                            // Any other command, such as MAIL FROM, gets a plain 250 OK.
                            writer.WriteLine("250 OK");
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Stopping the listener ends a session still blocked in AcceptTcpClient with an
                // exception. The wait below swallows it as AggregateException, so Dispose does not
                // throw when no client ever connected.
                _listener.Stop();
                try { _session.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
            }
        }
    }
}
