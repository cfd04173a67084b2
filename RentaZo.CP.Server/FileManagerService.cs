/*
 * Stores client-uploaded files in a configured working directory and streams them back to clients
 * in chunks over WCF. An upload is a Begin call that creates a "name.guid" file and registers a
 * session keyed by that guid, then any number of AddNextFileChunk calls that append to it, then an
 * End call that can unzip the file in place. A download is a Begin call that opens the file found
 * by its guid under a fresh session id, then GetNextFileChunk until it returns an empty array,
 * then an End call. Between calls, each transfer's open FileStream lives in a FileMgtSession held
 * by OpSessionManager. A static timer deletes aged files from the same directory every hour.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Bridarix.Utils;
using System.Diagnostics;
using RentaZo.CP.Common.FileManagerInterface;
using Bridarix.Utils.Application;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq;

namespace RentaZo.CP.Server
{
    /// <summary>Provides services to client-server and other file transfer operations.</summary>
    [ServiceBehavior(UseSynchronizationContext = false)]
    public class FileManagerService : IFileManagerService
    {
        /// <summary>
        /// One hour in milliseconds (3,600,000), used both as the first delay and as the period of
        /// the maintenance timer.
        /// </summary>
        protected const int maintenanceTimerInterval = 1000 * 60 * 60; // 1 hour
        private static Timer maintenanceTimer;

        /// <summary>
        /// Runs once before the type is first used: it reads the working directory from
        /// configuration, makes sure it exists and starts the timer, whose first cleanup fires one
        /// hour later rather than immediately.
        /// </summary>
        static FileManagerService()
        {
            fileManagerDir_ = AppConfig.Instance.FileManagerDir;

            if (!Directory.Exists(FileManagerDir))
                Directory.CreateDirectory(FileManagerDir);

            // The timer is kept in a static field so it stays referenced while the process runs.
            maintenanceTimer = new Timer(new TimerCallback(maintenenceTimerCallback), null, maintenanceTimerInterval, maintenanceTimerInterval);
        }

        /// <summary>
        /// Removes every file directly inside the working directory, leaving subdirectories alone;
        /// a failure on one file ends the loop with an exception.
        /// </summary>
        public static void DeleteAllFiles()
        {
            Log.WriteVerbose("FileManagerService is deleting temporary files...");
            string[] files = Directory.GetFiles(FileManagerDir);
            foreach (string file in files)
                File.Delete(file);
        }

        private static string fileManagerDir_ = null;
        public static string FileManagerDir
        {
            get
            {
                return fileManagerDir_;
            }
        }

        /// <summary>
        /// Unlike DeleteAllFiles, a failure on one file is reported and the loop goes on to the
        /// next file.
        /// </summary>
        private static void removeOldFiles()
        {
            string[] files = Directory.GetFiles(fileManagerDir_);
            foreach (string file in files)
            {
                try
                {
                    FileInfo fi = new FileInfo(file);
                    // A file goes once its creation time is more than six hours behind local time:
                    // a file created six and a half hours ago is deleted, while one created five
                    // hours ago stays until a later hourly run.
                    if (fi.CreationTime.AddHours(6) < DateTime.Now)
                    {
                        Log.WriteInfo("FileManagerService: removing old file " + Path.GetFileName(file), sourceForLog, null);
                        fi.Delete();
                    }
                }
                catch (Exception e)
                {
                    NonLocalizingServerExceptionHandler.Instance.ProcessException(e, sourceForLog, true);
                }
            }
        }

        #region OpSession timer callback

        /// <summary>
        /// Runs on a timer thread every hour; any exception raised by the cleanup is caught and
        /// reported, so the next tick still runs.
        /// </summary>
        protected static void maintenenceTimerCallback(object state)
        {
            try
            {
                if (Log.TraceLevel >= TraceLevel.Verbose)
                    Log.WriteInfo(string.Format("FileManagerService maintenance thread activated {{{0}}}.", Thread.CurrentThread.ManagedThreadId),
                            sourceForLog, null);

                removeOldFiles();
            }
            catch (Exception e)
            {
                NonLocalizingServerExceptionHandler.Instance.ProcessException(e, sourceForLog + ", maintenenceTimerCallback", true);
            }
        }

        #endregion

        #region IFileManagerService Members

        /// <summary>
        /// Begins a File upload operation for files larger than 64KB that can not be uploaded in one chunk due to size limitation of a typical WCF message.
        /// </summary>
        /// <param name="fileName">Name of the file to upload. Cannot contain invalid characters as defined by 
        /// <see cref="Path.GetInvalidPathChars">Path.GetInvalidPathChars</see></param>
        /// <returns>Returns a Guid that should be used as a parameter for <see cref="AddNextFileChunk"/> method that is responsible for transferring the actual file data. 
        /// After the file upload was finished <see cref="EndChunkedFileUpload"/> should be called to signal the server that no more data is to be expected.</returns>
        public Guid BeginChunkedFileUpload(string fileName, bool isZipped)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.BeginChunkedFileUpload called.");

                // Rejects names containing invalid path characters; CreateFilePath later strips
                // any directory part, so the stored file lands directly in FileManagerDir.
                if (fileName.Any(c => Path.GetInvalidPathChars().Contains(c)))
                {
                    throw new ArgumentException("The fileName argument (" + fileName + ") contains invalid characters.");
                }

                // Created again here in case the directory was removed after the static
                // constructor ran.
                if (!Directory.Exists(FileManagerDir))
                    Directory.CreateDirectory(FileManagerDir);

                FileMgtSession session = null;
                string filePath = null;
                try
                {
                    // The same guid names the file and keys the upload session, so the client uses
                    // one id for all three upload calls and later for download or delete.
                    Guid fileId = Guid.NewGuid();
                    filePath = CreateFilePath(fileId, fileName);
                    session = new FileMgtSession(fileId, new FileStream(filePath, FileMode.Create), isZipped);
                    session.FileStr.Flush();

                    OpSessionManager.Instance.AddSession(session);

                    return fileId;
                }
                catch (Exception)
                {
                    // If any step fails, the stream is closed and the half-created file is removed
                    // before the exception is rethrown.
                    if (session != null)
                        session.Dispose();
                    if (filePath != null)
                        File.Delete(filePath);

                    throw;
                }
            }
            catch (Exception e)
            {
                // Every public operation reports its exception to ServiceExceptionHandler and then
                // rethrows it to the WCF caller.
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Adds a file chunk of 64KB or less to the partly uploaded file.
        /// </summary>
        /// <param name="fileData">The next file portion to transfer</param>
        public void AddNextFileChunk(Guid fileIdAndSessionId, byte[] fileData)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.AddNextFileChunk called.");

                // A missing or expired session (FileMgtSession expires after five minutes) comes
                // back as null here and is turned into InvalidOpSessionException.
                FileMgtSession fileMgtSession = OpSessionManager.Instance.GetSession<FileMgtSession>(fileIdAndSessionId, throwIfNoSessionFound: false);

                if (fileMgtSession == null)
                {
                    throw new InvalidOpSessionException("AddNextFileChunk is called and no chunked info is found in the session. Make sure to call BeginChunkedFileUpload first.");
                }

                try
                {
                    // Seeking to the end means each chunk is appended in call order; chunks carry
                    // no offset, so the client must send them one after another.
                    fileMgtSession.FileStr.Position = fileMgtSession.FileStr.Length; //Jump to the end of the file
                    fileMgtSession.FileStr.Write(fileData, 0, fileData.Length); //Write the data at the end of the file
                    fileMgtSession.FileStr.Flush();

                    // Each successful chunk moves the session expiration forward, so only the idle
                    // time between chunks counts against the limit.
                    OpSessionManager.Instance.UpdateSessionExpiration(fileMgtSession.SessionId);
                }
                catch (Exception)
                {
                    // A write failure closes the stream and deletes the partial file, so the
                    // upload cannot resume and must start again with BeginChunkedFileUpload.
                    fileMgtSession.Dispose();
                    if (fileMgtSession.FileStr != null)
                        File.Delete(fileMgtSession.FileStr.Name);

                    throw;
                }
            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Signals the end of the chunked file upload operation
        /// </summary>
        public void EndChunkedFileUpload(Guid fileIdAndSessionId)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.EndChunkedFileUpload called.");

                // Unlike the chunk methods, this lets the session manager throw directly when the
                // session is gone.
                FileMgtSession fileMgtSession = OpSessionManager.Instance.GetSession<FileMgtSession>(fileIdAndSessionId, throwIfNoSessionFound: true);

                try
                {
                    // For an upload that is not zipped nothing more happens, because the file
                    // already holds its final content.
                    if (fileMgtSession.Zipped)
                    {
                        // The upload's stream is closed first, so that the file can be moved.
                        fileMgtSession.FileStr.Close();
                        unzipFile(fileMgtSession.FileStr.Name);
                    }
                }
                catch (Exception ex)
                {
                    // unzipFile throws with this message only after putting the uploaded archive
                    // back under its original name, so that file is kept instead of being deleted
                    // below.
                    if (ex.Message == "unable to unzip")
                        throw;

                    if (fileMgtSession.FileStr != null)
                    {
                        File.Delete(fileMgtSession.FileStr.Name);
                        fileMgtSession.Dispose();
                    }

                    throw;
                }
                finally
                {
                    // Runs on both success and failure, so the session is removed either way.
                    OpSessionManager.Instance.DisposeAndRemoveSession(fileMgtSession.SessionId);
                }
            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Finds the stored file by its guid, returns its original name and byte size through the
        /// out parameters, and registers a read session under a new id that differs from the file
        /// guid; GetNextFileChunk and EndChunkedFileDownload take that new id.
        /// </summary>
        public Guid BeginChunkedFileDownload(Guid fileGuid, bool zip, out string fileName, out int fileSize)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.BeginChunkedFileDownload called.");
                FileMgtSession fileMgtSession = null;
                try
                {
                    Guid sessionId = Guid.NewGuid();
                    string filePath = GetFilePath(fileGuid, throwIfNotFound: false);
                    if (filePath == null)
                        throw new Exception("FileManagerService.BeginChunkedFileDownload, file not exists for fileGuid " + fileGuid.ToString());

                    // For "report.pdf.<guid>" this yields "report.pdf"; a file named by the bare
                    // guid yields "".
                    fileName = GetFileNameWithoutGuid(Path.GetFileName(filePath));

                    // Opened read-only with FileShare.Read, so several downloads of the same file
                    // can be open at once.
                    fileMgtSession = new FileMgtSession(sessionId, new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read), false);

                    fileSize = (int)fileMgtSession.FileStr.Length;
                    // Reading starts from the first byte.
                    fileMgtSession.FileStr.Position = 0; //Jump to the beginning of the file

                    OpSessionManager.Instance.AddSession(fileMgtSession);

                    return sessionId;
                }
                catch (Exception)
                {
                    if (fileMgtSession != null)
                        fileMgtSession.Dispose();
                    throw;
                }
            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Returns the next chunk of a file being downloaded in chunks from the server in case of huge (over 64K) files.
        /// </summary>
        /// <param name="sessionId">File download session id</param>
        /// <param name="byteCount">The maximum number of bytes to return</param>
        public byte[] GetNextFileChunk(Guid sessionId, int byteCount)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.GetNextFileChunk called.");
                FileMgtSession fileMgtSession = OpSessionManager.Instance.GetSession<FileMgtSession>(sessionId, throwIfNoSessionFound: false);
                if (fileMgtSession == null)
                {
                    throw new InvalidOpSessionException("GetNextFileChunk is called and no chunked info is found in the session. Make sure to call BeginChunkedFileDownload first.");
                }
                try
                {
                    if (byteCount < 0)
                        throw new ArgumentOutOfRangeException("byteCount");

                    // The bytes left between the current position and the end, clamped to zero in
                    // case the position lies past the end.
                    long remaining = Math.Max(fileMgtSession.FileStr.Length - fileMgtSession.FileStr.Position, 0);
                    // Example: for a 100,000-byte file at position 65,536 with byteCount 65,536,
                    // remaining is 34,464, so that many bytes are returned; the next call returns
                    // an empty array, which marks the end.
                    int countToRead = (int)Math.Min(byteCount, remaining);

                    byte[] data = new byte[countToRead];
                    int readBytes = fileMgtSession.FileStr.Read(data, 0, countToRead);
                    // Read may return fewer bytes than asked, so the array is shrunk to exactly
                    // the number of bytes delivered.
                    if (readBytes != countToRead)
                        Array.Resize(ref data, readBytes);

                    OpSessionManager.Instance.UpdateSessionExpiration(fileMgtSession.SessionId);
                    return data;
                }
                catch (Exception)
                {
                    // On failure the stream is closed, but the session stays registered until it
                    // expires or EndChunkedFileDownload is called.
                    fileMgtSession.Dispose();
                    throw;
                }
            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Signals the end of the chunked file download operation
        /// </summary>
        public void EndChunkedFileDownload(Guid sessionId)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.EndChunkedFileDownload called.");
                FileMgtSession fileMgtSession = OpSessionManager.Instance.GetSession<FileMgtSession>(sessionId, throwIfNoSessionFound: true);
                // Ending the session releases the read handle; the file stays in the directory
                // until DeleteFile or the hourly cleanup removes it.
                OpSessionManager.Instance.DisposeAndRemoveSession(fileMgtSession.SessionId);
            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }

        /// <summary>
        /// Deletes a Server supplied file in the FileManager's working directory.
        /// </summary>
        /// <param name="fileGuid">The guid of the file to remove.</param>
        public void DeleteFile(Guid fileGuid)
        {
            try
            {
                Log.WriteVerbose("FileManagerService.DeleteFile called.");

                // An unknown guid is not an error and deletes nothing; more than one match still
                // throws from GetFilePath.
                string file = GetFilePath(fileGuid, throwIfNotFound: false);
                if (file != null)
                    File.Delete(file);

            }
            catch (Exception e)
            {
                ServiceExceptionHandler.Instance.HandleException(e);
                throw;
            }
        }
        #endregion

        #region utilities

        /// <summary>
        /// Produces a path named by the bare guid, the form that GetFileNameWithoutGuid maps to "".
        /// </summary>
        public static string CreateFilePath(Guid fileGuid)
        {
            return Path.Combine(FileManagerDir, fileGuid.ToString());
        }

        public static string CreateFilePath(Guid fileGuid, string fileName)
        {
            // Drops any directory part the client sent, so "a\b\report.pdf" becomes "report.pdf".
            fileName = Path.GetFileName(fileName);
            // Adding the guid after a dot keeps names unique and lets GetFilePath find the file by
            // its suffix alone.
            fileName = fileName + "." + fileGuid.ToString();
            return Path.Combine(FileManagerDir, fileName);
        }

        /// <summary>
        /// Length of a Guid's default string form, 36 characters.
        /// </summary>
        private static readonly int guidLen = Guid.Empty.ToString().Length;

        /// <summary>
        /// in backward compatible mode (without GUID) the file name will be empty, thus return "".</summary> 
        /// <exception cref="ArgumentException">fileNameWithGuid is not valid (GUID not found)</exception> 
        public static string GetFileNameWithoutGuid(string fileNameWithGuid)
        {
            // A name of exactly 36 characters is taken to be a bare guid.
            if (fileNameWithGuid.Length == guidLen)
                return "";

            int guidMinLen = guidLen + 1;
            // A longer name needs at least one name character plus the dot, so lengths up to 37
            // are rejected.
            if (fileNameWithGuid.Length <= guidMinLen)
            {
                // backward compatible mode is disabled, the fileName is not in the correct format
                throw new ArgumentException("fileNameWithGuid");
            }
            // Cuts off the dot and the guid: a 47-character "report.pdf.<guid>" keeps its first 10
            // characters.
            return fileNameWithGuid.Substring(0, fileNameWithGuid.Length - guidMinLen);
        }

        /// <summary>
        /// Finds the one file whose name ends with the guid; when none exists it returns null or
        /// throws FileNotFoundException, as throwIfNotFound selects.
        /// </summary>
        public static string GetFilePath(Guid fileGuid, bool throwIfNotFound)
        {
            string searchPattern = "*" + fileGuid.ToString();
            string[] resultFiles = Directory.GetFiles(FileManagerDir, searchPattern);
            if (resultFiles.Length == 0)
            {
                if (throwIfNotFound)
                    throw new FileNotFoundException("File not found with guid " + fileGuid.ToString());
                else
                    return null;
            }

            // Several matches would make the guid ambiguous, so this throws whatever
            // throwIfNotFound says.
            if (resultFiles.Length > 1)
            {
                throw new Exception("More than one files found with guid " + fileGuid.ToString());
            }

            return resultFiles[0];
        }

        /// <summary>
        /// Replaces the uploaded archive with its extracted content at the same path: the file is
        /// renamed to "&lt;path&gt;.zip", the entries are written to the original path and the
        /// archive is deleted. The caller must close the upload stream first so the rename can
        /// happen. Each entry is written to the same path with FileMode.Create, so with several
        /// entries only the bytes of the last one remain.
        /// </summary>
        private void unzipFile(string fileName)
        {
            ZipInputStream zipStream = null;
            try
            {
                File.Move(fileName, fileName + ".zip");
                zipStream = new ZipInputStream(File.OpenRead(fileName + ".zip"));

                ZipEntry theEntry = zipStream.GetNextEntry();

                while (theEntry != null)
                {
                    using FileStream streamWriter = new FileStream(fileName, FileMode.Create, FileAccess.Write);

                    int size;
                    // Copies in 64 KB blocks; the loop ends when Read returns 0, and the final
                    // zero-length Write does nothing.
                    byte[] data = new byte[65536];
                    do
                    {
                        size = zipStream.Read(data, 0, data.Length);
                        streamWriter.Write(data, 0, size);
                    } while (size > 0);

                    streamWriter.Close();

                    theEntry = zipStream.GetNextEntry();
                }

                zipStream.Close();
                File.Delete(fileName + ".zip");
            }
            catch (Exception ex)
            {
                // Undoes partial work: the extracted output is removed and the archive is renamed
                // back to the original path, so the uploaded file survives.
                if (zipStream != null)
                    zipStream.Close();
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                if (File.Exists(fileName + ".zip"))
                {
                    File.Move(fileName + ".zip", fileName);
                }
                // EndChunkedFileUpload looks for this exact message to skip its own deletion.
                throw new Exception("unable to unzip", ex);
            }
        }
        #endregion

        #region private members

        /// <summary>
        /// Source name passed to logging and exception reporting.
        /// </summary>
        static readonly string sourceForLog = "FileManager";

        #endregion
    }
}
