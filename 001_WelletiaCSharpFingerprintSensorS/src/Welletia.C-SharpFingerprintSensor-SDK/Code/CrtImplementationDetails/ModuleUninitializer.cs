/*
 * Collects cleanup callbacks in one process-wide stack and runs them when the current AppDomain
 * unloads or the process exits. The single static instance subscribes one handler to both events
 * in its private constructor. AddHandler pushes callbacks and SingletonDomainUnload replays them.
 * Both hold the same static lock, so a registration cannot interleave with a replay.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Collections;

namespace CrtImplementationDetails {
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Static, so every caller shares this lock; only one instance is ever built, through the
        /// static field below.
        /// </summary>
        private static Object @lock = new Object();

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool acquiredLock = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref acquiredLock);
                // Prepares the handler ahead of time so it is ready to run inside the constrained
                // region at unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
                }
            finally
            {
                if (acquiredLock) Monitor.Exit(@lock);
            }
        }

        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [SecurityCritical]
        static ModuleUninitializer()
        {
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            System.AppDomain.CurrentDomain.DomainUnload += handler;
            System.AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool acquiredLock = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref acquiredLock);
                // A Stack enumerates newest first, so the handler added last runs first.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
                }
            finally
            {
                if (acquiredLock) Monitor.Exit(@lock);
            }
        }
    }
}
