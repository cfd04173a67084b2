/*
 * Collects per-connection change notices and, on each ten-second timer tick, reports in one event
 * the connections whose buffers are due. ContentChanged creates or refreshes a NotificationBuffer
 * under a lock. The tick swaps the whole dictionary out, picks the due entries with IsTimeToSend,
 * then merges the rest back with any notices that arrived meanwhile. The event fires on every
 * tick, with an empty list when nothing is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace RentaZo.CP.Server
{
    // Collects content change notifications per connection and signals them in batches.
    // A connection is signalled once it has been quiet for a while or has waited long enough.
    internal class ContentChangedPreProcessor : IDisposable
    {
        public event dSignalContentChanged OnSignalContentChanged;

        private class NotificationBuffer
        {
            // The delay we should wait between would-be equal notifications.
            private static readonly TimeSpan minWaitTime = TimeSpan.FromSeconds(10);
            /// <summary>
            /// A buffer is due once it is 25 seconds old or has been quiet for 10 seconds. Because
            /// the timer also ticks every 10 seconds, the actual delay rounds up to the next tick.
            /// </summary>
            private static readonly TimeSpan maxWaitTime = TimeSpan.FromSeconds(25);

            /// <summary>
            /// Date and time the buffer first got a notification.
            /// This is only changed when we merge.
            /// </summary>
            private DateTime first;
            public DateTime FirstNotification { get { return first; } }

            /// <summary>
            /// Date and time the buffer last got a notification. 
            /// We need this information for our smarter waiting ability.
            /// </summary>
            private DateTime last;
            public DateTime LastNotification { get { return last; } }

            public NotificationBuffer()
            {
                first = last = DateTime.Now;
            }

            /// <summary>
            /// Example: notices arrive at 0 s and 8 s. At the 10 s tick the age is 10 and the quiet
            /// time is 2, so the buffer waits. At the 20 s tick the quiet time is 12, so it is
            /// sent. Notices arriving every 5 s are still sent at the first tick at or after 25 s.
            /// </summary>
            internal bool IsTimeToSend(DateTime now)
            {
                return (now - first) >= maxWaitTime || (now - last) >= minWaitTime;
            }

            /// <summary>
            /// Widens this buffer to cover both time spans, so a merged buffer keeps its original
            /// age toward the 25 second cap.
            /// </summary>
            internal void Merge(NotificationBuffer other)
            {
                if (first > other.first)
                    first = other.first;
                if (last < other.last)
                    last = other.last;
            }

            internal void NotificationArrived()
            {
                last = DateTime.Now; // Latest
            }
        }

        /// <summary>
        /// Buffercollection that stores the updates.
        /// </summary>
        private Dictionary<Guid, NotificationBuffer> myNotifications;
        /// <summary>
        /// Guards myNotifications, which the tick replaces, so it cannot serve as the lock itself.
        /// </summary>
        private readonly object notificationsLock = new object();
        private System.Timers.Timer myTimer;
        protected bool disposed = false;

        public ContentChangedPreProcessor()
        {
            myNotifications = new Dictionary<Guid, NotificationBuffer>();
            myTimer = new System.Timers.Timer(10000); // 10 seconds
            myTimer.Elapsed += new ElapsedEventHandler(myTimer_Elapsed);
            myTimer.Start();
        }

        /// <summary>
        /// Records that the content of the given connection has changed.
        /// </summary>
        /// <param name="connectionGuid"></param>
        internal void ContentChanged(Guid connectionGuid)
        {
            lock (notificationsLock)
            {
                // A first notice starts a buffer with first and last both set to now. Later
                // notices only move last, so repeated changes postpone the send but never past the
                // 25 second cap.
                if (myNotifications.ContainsKey(connectionGuid))
                    myNotifications[connectionGuid].NotificationArrived();
                else
                    myNotifications[connectionGuid] = new NotificationBuffer();
            }
        }

        /// <summary>
        /// A timer, amelyik idonkent varaz, hogy mikor gyujtottunk ossze ertekes pluszkat.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (disposed)
                return;

            // Taking the dictionary out lets ContentChanged keep adding to a fresh one while due
            // entries are picked without holding the lock.
            Dictionary<Guid, NotificationBuffer> notifications = swapNotifications();
            List<Guid> refreshedConnectionGuids = new List<Guid>();

            DateTime now = DateTime.Now;

            // Process in a copied list, so that we can remove while we iterate
            foreach (Guid connectionGuid in notifications.Keys.ToArray())
            {
                if (notifications[connectionGuid].IsTimeToSend(now))
                {
                    refreshedConnectionGuids.Add(connectionGuid);
                    notifications.Remove(connectionGuid);
                }
            }

            // Buffers that were not sent go back, combined with any notices added during this
            // pass.
            mergeNotifications(notifications);

            // Send out the notification
            if (OnSignalContentChanged != null)
                OnSignalContentChanged(refreshedConnectionGuids);
        }

        private Dictionary<Guid, NotificationBuffer> swapNotifications()
        {
            Dictionary<Guid, NotificationBuffer> swapped;
            lock (notificationsLock)
            {
                swapped = myNotifications;
                myNotifications = new Dictionary<Guid, NotificationBuffer>();
            }
            return swapped;
        }

        private void mergeNotifications(Dictionary<Guid, NotificationBuffer> _notifications)
        {
            lock (notificationsLock)
            {
                // A connection present in both dictionaries ends up with one buffer spanning both.
                // Connections only in the newer dictionary keep their buffer as it is. The
                // processed dictionary then becomes the live one.
                foreach (var n in myNotifications)
                {
                    if (_notifications.ContainsKey(n.Key))
                        _notifications[n.Key].Merge(n.Value);
                    else
                        _notifications[n.Key] = n.Value;
                }
                myNotifications = _notifications;
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (disposed)
                return;

            // The timer is stopped and released only on an explicit Dispose. The disposed flag is
            // set either way, so later ticks return early and repeated calls do nothing.
            if (isDisposing)
            {
                // free managed resources
                myTimer.Stop();
                myTimer.Dispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        public delegate void dSignalContentChanged(IEnumerable<Guid> connectionGuids);
    }
}
