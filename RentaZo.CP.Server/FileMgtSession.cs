using System;
using System.IO;

namespace RentaZo.CP.Server
{
    /// <summary>
    /// Handles the single session of a chunked file upload operation.
    /// </summary>
    class FileMgtSession : OpSession, IDisposable
    {
        private static readonly TimeSpan expirationTimeSpan = new TimeSpan(0, 5, 0);	// 5 mins for expiration

        public FileMgtSession(Guid sessionId, FileStream fileStream, bool zipped)
            : base(sessionId, expirationTimeSpan)
        {
            FileStr = fileStream;
            Zipped = zipped;
        }

        #region IDisposable Members

        bool disposed;

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                if (FileStr != null)
                    FileStr.Dispose();
            }
        }

        #endregion

        /// <summary>Get the file stream used for the file transfer</summary>
        public FileStream FileStr { get; private set; }

        public bool Zipped { get; private set; }
    }
}
