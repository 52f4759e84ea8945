// Stand-in for Chilkat .NET (Chilkat.MailMan): the SMTP members EmailExchange calls, done by
// MailKit's SmtpClient (one connection per SendEmail).
using System;
using System.Linq;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace Chilkat
{
    public class MailMan : IDisposable
    {
        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; } = 25;
        public bool SmtpSsl { get; set; }
        public bool StartTLS { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }

        /// <summary>Authentication method ("LOGIN", "PLAIN", "CRAM-MD5", "NONE"); empty: any the server offers.</summary>
        public string SmtpAuthMethod { get; set; }

        /// <summary>Seconds to wait for the connection.</summary>
        public int ConnectTimeout { get; set; } = 30;

        /// <summary>Seconds to wait for each reply once connected.</summary>
        public int ReadTimeout { get; set; } = 30;

        public string LastErrorText { get; private set; } = string.Empty;

        /// <summary>
        /// Chilkat starts its own evaluation with any unlock code; the stand-in has no licence of its own.
        /// </summary>
        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }

        public bool SendEmail(Email email)
        {
            try
            {
                using (var client = new SmtpClient())
                {
                    // Chilkat does not verify the server's certificate unless asked to.
                    client.ServerCertificateValidationCallback = (s, c, h, e) => true;
                    client.Timeout = (ConnectTimeout > 0 ? ConnectTimeout : 30) * 1000;
                    client.Connect(SmtpHost, SmtpPort,
                        SmtpSsl ? SecureSocketOptions.SslOnConnect
                        : StartTLS ? SecureSocketOptions.StartTls
                        : SecureSocketOptions.None);
                    client.Timeout = (ReadTimeout > 0 ? ReadTimeout : 30) * 1000;

                    string method = (SmtpAuthMethod ?? string.Empty).Trim().ToUpperInvariant();
                    // As Chilkat does, a server that offers no authentication is used without it.
                    if (!string.IsNullOrEmpty(SmtpUsername) && method != "NONE"
                        && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                    {
                        if (method.Length > 0 && client.AuthenticationMechanisms.Contains(method))
                        {
                            foreach (string other in client.AuthenticationMechanisms.Where(m => m != method).ToList())
                            {
                                client.AuthenticationMechanisms.Remove(other);
                            }
                        }
                        client.Authenticate(SmtpUsername, SmtpPassword ?? string.Empty);
                    }

                    client.Send(email.GetMimeMessage());
                    client.Disconnect(true);
                }

                LastErrorText = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.ToString();
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
