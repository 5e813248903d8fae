/*
 * Uploads unsent order lines in the background on a timer. Start creates a timer that calls
 * runCycle right away and then on each interval. runCycle takes the static lock so cycles never
 * overlap, and it does no work while storage reports an order being saved. processUnsent groups
 * unsent lines by supplier and retailer pair. It uploads each group, marks the lines synced and
 * saves them. Dispose stops the timer.
 */
using expo.Models;
using expo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace expo
{
    public class BackgroundService : IBackgroundService, IDisposable
    {
        /// <summary>
        /// Static, so every instance in the process shares it and only one upload cycle can run at
        /// a time.
        /// </summary>
        public static object overrunLock = new object();
        private Timer timer;
        private IStorageService storage;
        private IOnlineService online;
        public BackgroundService(IStorageService store, IOnlineService service)
        {
            storage = store;
            online = service;
        }
        public void Start(int interval)
        {
            // Intervals under 1000 ms become 2000 ms: 500 gives 2000, while 1500 stays 1500.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            //hard floor the interval
            if (interval < 1000) interval = 2000;
            //start the cycle in 0 secs....
            timer = new Timer((state) => runCycle(state),
                       autoEvent, 0, interval);

        }

        private void runCycle(object state)
        {
            // Waits up to one second for a cycle that is still running; if the lock is not free,
            // this tick does nothing and no work is queued for it.
            if (Monitor.TryEnter(overrunLock, 1000))
            {
                try
                {
                    if (!storage.isSavingOrder())
                        processUnsent();
                }
                catch { }
                finally
                {
                    Monitor.Exit(overrunLock);
                }
            }

        }



        private void processUnsent()
        {
            // The saving check is repeated here and before each group, so the upload stops as soon
            // as a foreground save begins.
            if (storage.isSavingOrder()) return;
            List<OrderLine> items = storage.GetUnsent();
            if (items != null && items.Count > 0)
                foreach (var grp in items.Select(ln => new { supplierId = ln.SupplierID, retailerId = ln.RetailerID }).Distinct().ToList())
                {

                    try
                    {
                        // Lines for (S1,R1), (S1,R2) and (S1,R1) make two groups: one with two
                        // lines and one with one line.
                        var orderlines = items.Where(ln => ln.SupplierID == grp.supplierId && ln.RetailerID == grp.retailerId).ToList();
                        if (storage.isSavingOrder()) return;
                        bool sent = true;
                        // A group whose quantities are all zero is not uploaded, but sent stays
                        // true, so it is still marked synced and saved.
                        if (!orderlines.All(ln => ln.Quantity == 0))
                            sent = online.UploadOrder(orderlines).Result;

                        // A failed upload or an exception leaves that group unmarked and unsaved;
                        // the other groups are still processed.
                        if (sent)
                        {
                            foreach (OrderLine line in orderlines)
                                line.IsSynced = true;
                            storage.SaveOrdersToLocalDb(orderlines, true, false);
                        }
                    }
                    catch { }

                }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            //if the timer already exist we want to stop it and release it
            if (timer != null)
            {
                timer.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                timer = null;
            }
        }
    }
}
