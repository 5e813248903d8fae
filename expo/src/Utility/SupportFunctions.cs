/*
 * TimeRemaining measures the time left before a cutoff and never returns less than zero.
 * SetupSharedServices starts App Center analytics and crash reporting and registers OrderSupport
 * with the Unity container.
 */
using expo.Services;
using expo.Utility;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using Unity;

namespace expo.Utility
{
    public static class SupportFunctions
    {
        public static TimeSpan TimeRemaining(DateTime cutoff)
        {
            // Uses local time, so the cutoff must be in local time too. A cutoff five minutes ago
            // gives TimeSpan.Zero.
            var remaining = cutoff - DateTime.Now;
            if (remaining.TotalSeconds < 0)
                remaining = new TimeSpan();
            return remaining;
        }
        public static void SetupSharedServices(IUnityContainer container)
        {
            AppCenter.Start("ios=<IOS_APP_SECRET>;" + "android=<ANDROID_APP_SECRET>", typeof(Analytics), typeof(Crashes));
            // With no lifetime manager given, Unity creates a new OrderSupport each time
            // IOrderSupport is resolved.
            container.RegisterType<IOrderSupport, OrderSupport>();
        }
    }
}
