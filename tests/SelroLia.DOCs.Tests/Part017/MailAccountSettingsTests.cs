/*
 * Round-trips IMapAccountSettings through its Serialize string and its static Deserialize. The
 * first test expects every folder name, flag and SMTP or IMAP member to survive, password bytes
 * included. The second expects credentials the account does not own to be dropped, while ports 25
 * and 110 still read back. The third loads older markup: UseSSL="True" reads as implicit SSL, and
 * an omitted SaveOnServer reads as true.
 */
using SelroLia.DOCs.Data.Mail;
using Xunit;

namespace SelroLia.DOCs.Tests.Part017
{
    public class MailAccountSettingsTests
    {
        // The mail server stores an account's settings as this XML string and reads them back
        // before it connects to the IMAP/SMTP servers.
        [Fact]
        public void AccountSettingsLoadBack()
        {
            var saved = new IMapAccountSettings
            {
                InboxFolderName = "INBOX",
                SentFolderName = "Sent",
                DeletedFolderName = "Trash",
                DraftsFolderName = "Drafts",
                CopyAccountLogin = true,
                SaveOnServer = false,
                Smtp = new SmtpSettings
                {
                    ServerName = "127.0.0.1",
                    Port = 587,
                    UseAuthentication = true,
                    AuthenticationAsIncomingMail = false,
                    AuthenticationType = "LOGIN",
                    Login = "sender",
                    Password = new byte[] { 1, 2, 250 },
                    CopyToSent = true
                },
                IMap = new IMapSettings
                {
                    ServerName = "127.0.0.1",
                    Port = 993,
                    SSLMode = SSLMode.Implicit,
                    Login = "reader",
                    Password = new byte[] { 7, 8 },
                    MoveToDeleted = true
                }
            };

            // Deserialize builds a new object, so every value checked below came through the
            // string.
            IMapAccountSettings loaded = IMapAccountSettings.Deserialize(saved.Serialize());

            Assert.Equal("INBOX", loaded.InboxFolderName);
            Assert.Equal("Sent", loaded.SentFolderName);
            Assert.Equal("Trash", loaded.DeletedFolderName);
            Assert.Equal("Drafts", loaded.DraftsFolderName);
            Assert.True(loaded.CopyAccountLogin);
            Assert.False(loaded.SaveOnServer);

            Assert.Equal("127.0.0.1", loaded.Smtp.ServerName);
            Assert.Equal(587, loaded.Smtp.Port);
            Assert.True(loaded.Smtp.UseAuthentication);
            Assert.False(loaded.Smtp.AuthenticationAsIncomingMail);
            Assert.Equal("LOGIN", loaded.Smtp.AuthenticationType);
            Assert.Equal("sender", loaded.Smtp.Login);
            // Passwords compare by content; the byte 250, above 127, survives the string form
            // unchanged.
            Assert.Equal(new byte[] { 1, 2, 250 }, loaded.Smtp.Password);
            Assert.True(loaded.Smtp.CopyToSent);

            Assert.Equal("127.0.0.1", loaded.IMap.ServerName);
            Assert.Equal(993, loaded.IMap.Port);
            // The SSLMode enum value survives the round trip.
            Assert.Equal(SSLMode.Implicit, loaded.IMap.SSLMode);
            Assert.Equal("reader", loaded.IMap.Login);
            Assert.Equal(new byte[] { 7, 8 }, loaded.IMap.Password);
            Assert.True(loaded.IMap.MoveToDeleted);
        }

        // SMTP that signs in with the incoming account's credentials keeps none of its own; a
        // password that is asked for at sign-in is never stored; default ports are left out.
        [Fact]
        public void CredentialsNotOwnedAreNotStored()
        {
            var saved = new IMapAccountSettings
            {
                Smtp = new SmtpSettings
                {
                    ServerName = "127.0.0.1",
                    Port = 25,
                    UseAuthentication = true,
                    AuthenticationAsIncomingMail = true,
                    Login = "sender",
                    Password = new byte[] { 1 }
                },
                IMap = new IMapSettings
                {
                    ServerName = "127.0.0.1",
                    Port = 110,
                    Login = "reader",
                    AskPassword = true,
                    Password = new byte[] { 2 }
                }
            };

            IMapAccountSettings loaded = IMapAccountSettings.Deserialize(saved.Serialize());

            Assert.True(loaded.Smtp.AuthenticationAsIncomingMail);
            // With AuthenticationAsIncomingMail set, the SMTP login and password come back null
            // although both were set.
            Assert.Null(loaded.Smtp.Login);
            Assert.Null(loaded.Smtp.Password);
            // Port 25 still reads back as 25.
            Assert.Equal(25, loaded.Smtp.Port);
            Assert.True(loaded.IMap.AskPassword);
            Assert.Equal("reader", loaded.IMap.Login);
            // AskPassword drops only the IMAP password; the login stays.
            Assert.Null(loaded.IMap.Password);
            // Port 110 still reads back as 110.
            Assert.Equal(110, loaded.IMap.Port);
        }

        // Settings saved by older versions name SSL as UseSSL="True": that is implicit SSL.
        [Fact]
        public void OlderUseSslMeansImplicitSsl()
        {
            // Older markup: UseSSL on both servers, the element spelled Imap, and no SaveOnServer
            // attribute.
            IMapAccountSettings loaded = IMapAccountSettings.Deserialize(
                "<IMapAccountSettings><Smtp ServerName=\"127.0.0.1\" UseSSL=\"True\" /><Imap ServerName=\"127.0.0.1\" Login=\"reader\" UseSSL=\"True\" SSLMode=\"Explicit\" /></IMapAccountSettings>");

            // On SMTP the older flag is read into UseSSL.
            Assert.True(loaded.Smtp.UseSSL);
            // On IMAP, UseSSL="True" overrides the SSLMode="Explicit" attribute and gives
            // Implicit.
            Assert.Equal(SSLMode.Implicit, loaded.IMap.SSLMode);
            // An absent SaveOnServer reads as true.
            Assert.True(loaded.SaveOnServer);
        }
    }
}
