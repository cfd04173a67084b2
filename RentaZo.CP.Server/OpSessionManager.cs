/*
 * Keeps a process-wide registry of operation sessions keyed by GUID, each with a sliding expiry. A
 * session expires a fixed span after creation or after its last UpdateSessionExpiration call. A
 * timer firing every 60 seconds disposes expired sessions that are IDisposable and removes all
 * expired ones, so a session can outlive its expiry by up to about a minute. Each dictionary
 * access goes through one static lock.
 */
using System;
using System.Threading;

using Bridarix.Utils;
using Bridarix.Utils.Application;

namespace RentaZo.CP.Server
{
	#region ISessionMgt interface

	public interface ISessionMgt
	{
		void UpdateTimeOfExpiration();
		bool IsExpired();
	}

	#endregion

	#region OpSession class

	/// <summary>
	/// The expiry methods are implemented explicitly, so they are reachable only through
	/// ISessionMgt, as the manager uses them.
	/// </summary>
	public class OpSession : ISessionMgt
	{
		public readonly Guid SessionId;
		readonly TimeSpan expirationTimeSpan;
		DateTime expirationTime;

		/// <summary>
		/// Uses local time: with a 20-minute span, a refresh at 10:00 sets expiry to 10:20, and
		/// IsExpired is true only after that.
		/// </summary>
		void ISessionMgt.UpdateTimeOfExpiration() { expirationTime = DateTime.Now + expirationTimeSpan; }
		bool ISessionMgt.IsExpired() { return expirationTime < DateTime.Now; }

		public OpSession(TimeSpan expirationTimeSpan) : this(Guid.NewGuid(), expirationTimeSpan) { }
		public OpSession(Guid sessionId, TimeSpan expirationTimeSpan)
		{
			this.SessionId = sessionId;
			this.expirationTimeSpan = expirationTimeSpan;
			((ISessionMgt)this).UpdateTimeOfExpiration();
		}

        public override string ToString()
        {
			return $"Type: {this.GetType().Name}; Id: {SessionId}";
        }
    }

	#endregion

    #region OpSessionManager class
    public class OpSessionManager
	{
		/// <summary>
		/// Static, so one lock guards all instances. Monitor locks are reentrant, which lets the
		/// locked methods below call GetSession and DisposeAndRemoveSession while holding it.
		/// </summary>
		protected static object syncObject = new object();
		protected static OpSessionManager theSessionManager = new OpSessionManager("SessionManager");

		protected const int maintenanceTimerInterval = 60 /*s*/ * 1000 /*ms*/;

        protected Timer maintenanceTimer;

		public static OpSessionManager Instance
		{
			get { return theSessionManager; }
		}

        protected System.Collections.Generic.Dictionary<Guid, OpSession> sessions = new System.Collections.Generic.Dictionary<Guid, OpSession>();

		protected readonly string sourceForLog = "SessionManager";
		protected OpSessionManager(string sourceForLog)
		{
			this.sourceForLog = sourceForLog;
			// The first tick comes one interval after construction and then every interval; the
			// field keeps the Timer referenced.
			maintenanceTimer = new Timer(
				maintenenceTimerCallback, null, maintenanceTimerInterval, maintenanceTimerInterval);
		}

		public int GetSessionCount()
		{
			lock (syncObject)
			{
				return sessions.Count;
			}
		}

        public void AddSession(OpSession session)
		{
			lock (syncObject)
			{
				Log.WriteVerbose("AOpSessionManager.AddSession");
				// Dictionary.Add throws ArgumentException if a session with the same id is already
				// registered.
				sessions.Add(session.SessionId, session);
			}
		}

        public OpSession GetSession(Guid sessionId, bool throwIfNoSessionFound)
        {
            OpSession result;
            lock (syncObject)
            {
                if (!sessions.TryGetValue(sessionId, out result))
                {
                    if (throwIfNoSessionFound)
                    {
                        throw new InvalidOpSessionException();
                    }
                    return null;
                }
            }
            return result;
        }

		/// <summary>With throwIfNoSessionFound a missing session raises InvalidOpSessionException; without it the answer is null.</summary>
		public TSessionType GetSession<TSessionType>(Guid sessionId, bool throwIfNoSessionFound)
			where TSessionType : class
		{
			OpSession baseS;
			lock (syncObject)
			{
				if (!sessions.TryGetValue(sessionId, out baseS))
				{
					if (throwIfNoSessionFound)
					{
						throw new InvalidOpSessionException();
					}
					return null;
				}
			}

			// The null check and type cast run outside the lock; a null stored under the id raises
			// an exception rather than returning null.
			if (baseS == null)
			{
				throw new Exception("session==null");
			}

			var session = baseS as TSessionType;
			if (session == null)
			{
				throw new Exception($"Session type is accessed as wrong type. Actual: {baseS.GetType().Name}, Expected: {typeof(TSessionType)}");
			}
			return session;
		}

		public void UpdateSessionExpiration(Guid sessionId)
		{
			lock (syncObject)
			{
				// Throws InvalidOpSessionException for an unknown id, so refreshing a removed
				// session fails.
				ISessionMgt session = GetSession(sessionId, true);
				session.UpdateTimeOfExpiration();
			}
		}

		public void DisposeAndRemoveSession(Guid sessionId)
		{
			Log.WriteVerbose($"{nameof(OpSessionManager)}.{nameof(DisposeAndRemoveSession)}");

			lock (syncObject)
			{
				// Dispose runs before removal; if Dispose throws, the session stays registered.
				var session = GetSession(sessionId, true);
				var disposable = session as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				sessions.Remove(sessionId);
			}
		}

		protected void removeExpiredSessions()
		{
            // Ids are copied first because DisposeAndRemoveSession removes entries, and changing a
            // Dictionary while enumerating it throws.
            var sessionIds = new System.Collections.Generic.List<Guid>();

			// remove expired sessions
			lock (syncObject)
			{
				foreach (System.Collections.Generic.KeyValuePair<Guid, OpSession> pair in sessions)
				{
					sessionIds.Add(pair.Key);
				}
				foreach (Guid sessionId in sessionIds)
				{
					// Each session has its own try, so one failing Dispose does not stop the rest
					// from being checked.
					try
					{
						ISessionMgt session = sessions[sessionId];
						if (session.IsExpired())
						{
							Log.WriteInfo("AOpSessionManager: removing expired op session " + session.ToString(), sourceForLog, null);
							DisposeAndRemoveSession(sessionId);
						}
					}
					catch (Exception eit)
					{
						NonLocalizingServerExceptionHandler.Instance.ProcessException(eit, sourceForLog, true);
					}
				}
			}
		}

        protected void maintenenceTimerCallback(object state)
        {
            try
            {
				if (Log.TraceLevel >= System.Diagnostics.TraceLevel.Info)
				{
					Log.WriteInfo($"{nameof(OpSessionManager)} maintenance thread activated {{{Thread.CurrentThread.ManagedThreadId}}}.", sourceForLog, null);
				}

                removeExpiredSessions();
            }
            catch (Exception e)
            {
                // Exceptions are reported and swallowed so the callback never throws on the
                // timer's thread.
                NonLocalizingServerExceptionHandler.Instance.ProcessException(e, sourceForLog + ", maintenenceTimerCallback", true);
            }
        }
    }
    #endregion
}
