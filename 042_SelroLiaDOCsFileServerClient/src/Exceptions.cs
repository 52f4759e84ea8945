/*
 * Defines exception types for file server failures, each taking its message from the Messages
 * resource class. Some wrap the exception that caused them, and the rest take no arguments and
 * carry only the resource text.
 */
using SelroLia.DOCs.Resources.Strings;
using System;

namespace SelroLia.DOCs.FileServerClient
{
    [Serializable]
    public class FileServerErrorException : Exception
    {
        /// <summary>
        /// The message is the resource text followed directly by the inner exception's message,
        /// with no separator added. The argument must not be null, because its Message is read
        /// before the base constructor runs.
        /// </summary>
        public FileServerErrorException(Exception exception) : 
            base(Messages.FileServerError + exception.Message, exception)
        {
        }
    }

    [Serializable]
    public class FileServerNotFoundException : Exception
    {
        /// <summary>
        /// server is inserted into the ServerIsNotFound resource string through string.Format, and
        /// the cause is kept as the inner exception.
        /// </summary>
        public FileServerNotFoundException(string server, Exception exception) :
            base(string.Format(Messages.ServerIsNotFound, server), exception) { }
    }

    [Serializable]
    public class ConnectionLostException : Exception
    {
        /// <summary>
        /// Chains to the wrapping constructor with null, so exceptions built this way have no inner
        /// exception.
        /// </summary>
        public ConnectionLostException() : this(null) { }
        public ConnectionLostException(Exception exception) : 
            base(Messages.FileServerConnectionLost, exception)
        {
        }
    }

    [Serializable]
    public class FileDownloadErrorException : Exception
    {
        public FileDownloadErrorException() : base(Messages.TransferringFileFromServerError) { }
    }

    [Serializable]
    public class FileUploadErrorException : Exception
    {
        public FileUploadErrorException() : base(Messages.TransferringFileToServerError) { }
    }

    [Serializable]
    public class FileDeleteErrorException : Exception
    {
        public FileDeleteErrorException() : base(Messages.DeletingFileError) { }
    }

    [Serializable]
    public class FileNotCheckedOutException : Exception
    {
        public FileNotCheckedOutException() : base(Messages.FileIsNotCheckedOutError) { }
    }
    [Serializable]
    public class FileIsCheckedOutException : Exception
    {
        public FileIsCheckedOutException() : base(Messages.FileIsCheckedOutError) { }
    }
}
