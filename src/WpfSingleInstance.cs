using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace CALRILIO
{
    /// <summary>
    /// One running program for every user: a named system-wide mutex, held while it runs.
    /// </summary>
    public static class WpfSingleInstance
    {
        private static Mutex _mutex;

        /// <summary>
        /// A second start ends here, before any window opens.
        /// </summary>
        public static void Make(SingleInstanceModes mode = SingleInstanceModes.ForEveryUser)
        {
            // Every user may open the mutex, so another user's start finds it too
            MutexSecurity security = new MutexSecurity();
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));

            bool createdNew;
            try
            {
                _mutex = new Mutex(true, "Global\\CALRILIO." + mode, out createdNew, security);
            }
            catch
            {
                createdNew = false;
            }

            if (!createdNew) Environment.Exit(0);
        }
    }
}
