/*
 * Serves the host interface by passing log writes to CPLog, content-change notices to a
 * ContentChangedPreProcessor and temporary-folder requests to AppConfig. It also turns the
 * activation auth code into an Edition. The preprocessor raises an event carrying a set of
 * connection GUIDs, and each GUID is then passed to ContentManager one by one. Disposing releases
 * the preprocessor once.
 */
using System;
using System.Collections.Generic;
using Bridarix.Utils;

using RentaZo.Activator.Common;
using RentaZo.CP.Server;

using RentaZo.CP.Common;
using RentaZo.CP.Connectors.Interfaces;

namespace RentaZo.CP.Server
{
    public class ServerApp : IServerApp, IDisposable
    {
        protected bool disposed = false;
        /// <summary>
        /// Owned by this instance, which wires its event in the constructor and disposes it in
        /// Dispose.
        /// </summary>
        private ContentChangedPreProcessor contentChangedPreProcessor = new ContentChangedPreProcessor();

        #region Constructor

        public ServerApp()
            : base()
        {
            // The set-taking overload is the one bound here, so every GUID the preprocessor raises
            // is passed on to the single-GUID overload.
            contentChangedPreProcessor.OnSignalContentChanged += new ContentChangedPreProcessor.dSignalContentChanged(signalContentChangedForRentaZo);
        }

        #endregion

        #region IServerApp Members

        public void WriteLog(CPLogSeverity severity, string connection, string project, string event_, string info, string details)
        {
            CPLog.Write(severity, connection, project, event_, info, details);
        }

        public void ContentChanged(Guid connectionGuid)
        {
            // ContentManager is not signalled here; that only happens when the preprocessor raises
            // its event.
            contentChangedPreProcessor.ContentChanged(connectionGuid);
        }

        public string GetTemporaryFolder()
        {
            return AppConfig.Instance.TempDir;
        }

        public Edition GetEdition(int funcNum)
        {
            switch (ActivationHandler.GetAuthCode(funcNum))
            {
                case CPX_AuthCode.OpenSourceCode: return Edition.ReferenceCode;
                case CPX_AuthCode.License: return Edition.Professional;
                case CPX_AuthCode.Developer: return Edition.Developer;
                // Any auth code other than the three mapped ones throws instead of falling back to
                // an edition.
                default: throw new NotSupportedException();
            }
        }

        #endregion

        #region Private Methods

        private void signalContentChangedForRentaZo(IEnumerable<Guid> connectionGuids)
        {
            // An empty set makes no calls, and a repeated GUID is signalled once for each time it
            // appears.
            foreach (var guid in connectionGuids)
            {
                signalContentChangedForRentaZo(guid);
            }
        }

        private void signalContentChangedForRentaZo(Guid connectionGuid)
        {
            ContentManager.SignalContentChangedForRentaZo(connectionGuid);
        }

        #endregion

        #region IDisposable Members
        protected virtual void Dispose(bool isDisposing)
        {
            if (!disposed)
            {
                // The preprocessor is disposed only on the explicit Dispose path, and the disposed
                // flag turns repeat calls into no-ops.
                if (isDisposing)
                {
                    contentChangedPreProcessor.Dispose();
                }
                
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
