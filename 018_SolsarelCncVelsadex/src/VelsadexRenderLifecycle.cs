/*
 * Makes sure each Velsadex render view is stopped and disposed exactly once, either when its
 * hosting window closes or when the application calls `StopAll`. Each `VelsadexControlLifetime`
 * adds itself to a static registry of weak references. It follows the host's `Loaded` and
 * `Unloaded` events to keep a single subscription on the current owner window's `Closing` event.
 * `StopAll` takes a snapshot of the live entries under a lock and stops each one outside it. It
 * throws afterwards if any of them failed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using devDept.Velsadex;

namespace Solsarel.Cnc.Velsadex
{
    /// <summary>
    /// Coordinates shutdown of all Velsadex render resources managed by this assembly.
    /// </summary>
    public static class VelsadexRenderLifecycle
    {
        private static readonly object sync_ = new object();
        /// <summary>
        /// Weak references keep the registry from holding controls alive. Dead entries are pruned
        /// whenever a lifetime registers or unregisters, and whenever `StopAll` runs.
        /// </summary>
        private static readonly List<WeakReference> controls_ = new List<WeakReference>();

        internal static void Register(VelsadexControlLifetime control)
        {
            lock (sync_)
            {
                controls_.RemoveAll(reference => !reference.IsAlive);
                controls_.Add(new WeakReference(control));
            }
        }

        internal static void Unregister(VelsadexControlLifetime control)
        {
            lock (sync_)
            {
                // Removes this lifetime by reference equality, along with any entries that have
                // already been collected.
                controls_.RemoveAll(reference => !reference.IsAlive || reference.Target == control);
            }
        }

        /// <summary>
        /// Stops animation and releases native Velsadex scene resources.
        /// Call this from the application shutdown path while the rendering context can still be made current.
        /// </summary>
        public static void StopAll()
        {
            VelsadexControlLifetime[] snapshot;
            // `Stop` calls `Unregister`, which removes entries from `controls_`. Stopping while
            // enumerating that list would change it mid-loop, so the live entries are copied first
            // and stopped outside the lock.
            lock (sync_)
            {
                var live = new List<VelsadexControlLifetime>();
                controls_.RemoveAll(reference => !reference.IsAlive);
                foreach (WeakReference reference in controls_)
                    if (reference.Target is VelsadexControlLifetime lifetime)
                        live.Add(lifetime);
                snapshot = live.ToArray();
            }

            // Every lifetime is attempted even if one fails, and only the first exception is kept
            // as the inner exception. For example, with three controls where the second throws,
            // the third is still stopped and the second's exception is then rethrown wrapped.
            Exception failure = null;
            foreach (VelsadexControlLifetime lifetime in snapshot)
            {
                try { lifetime.Stop(); }
                catch (Exception ex) { if (failure == null) failure = ex; }
            }

            if (failure != null)
                throw new InvalidOperationException("One or more Velsadex controls could not be stopped cleanly.", failure);
        }
    }

    internal sealed class VelsadexControlLifetime
    {
        private readonly FrameworkElement host_;
        private readonly Design renderView_;
        private readonly Action stopping_;
        private Window owner_;
        /// <summary>
        /// Holds 0 while live and 1 once stopped. It is an `int` so that `Interlocked.Exchange` and
        /// `Volatile.Read` can use it.
        /// </summary>
        private int disposed_;

        public bool IsDisposed => System.Threading.Volatile.Read(ref disposed_) != 0;

        public VelsadexControlLifetime(FrameworkElement host, Design renderView, Action stopping = null)
        {
            host_ = host ?? throw new ArgumentNullException(nameof(host));
            renderView_ = renderView ?? throw new ArgumentNullException(nameof(renderView));
            stopping_ = stopping;

            host_.Loaded += Host_Loaded;
            host_.Unloaded += Host_Unloaded;
            VelsadexRenderLifecycle.Register(this);

            // `Loaded` does not fire for a load that already happened, so an already loaded host
            // is attached to its window right away.
            if (host_.IsLoaded)
                AttachOwner();
        }

        private void Host_Loaded(object sender, RoutedEventArgs e)
        {
            AttachOwner();
        }

        private void Host_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachOwner();
        }

        private void AttachOwner()
        {
            if (IsDisposed)
                return;

            // `GetWindow` yields null when the host is not inside a window. In that case no
            // `Closing` handler is attached until a later load.
            Window newOwner = Window.GetWindow(host_);
            // Reloading into the same window keeps the existing subscription, so `Owner_Closing`
            // is not hooked twice.
            if (ReferenceEquals(owner_, newOwner))
                return;

            DetachOwner();
            owner_ = newOwner;
            if (owner_ != null)
                owner_.Closing += Owner_Closing;
        }

        private void DetachOwner()
        {
            if (owner_ == null)
                return;

            owner_.Closing -= Owner_Closing;
            owner_ = null;
        }

        private void Owner_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If an earlier `Closing` handler has already cancelled the close, the view stays
            // alive.
            if (e.Cancel)
                return;

            Stop();
        }

        internal void Stop()
        {
            // The exchange lets exactly one caller past, so a window close and `StopAll` running
            // together stop the view only once.
            if (System.Threading.Interlocked.Exchange(ref disposed_, 1) != 0)
                return;

            host_.Loaded -= Host_Loaded;
            host_.Unloaded -= Host_Unloaded;
            DetachOwner();
            VelsadexRenderLifecycle.Unregister(this);

            // Each nested `finally` makes the next step run even when an earlier one throws. The
            // order is: the host callback, then stopping animation, then suspending updates, with
            // disposal always last. An exception from a later step replaces an earlier one.
            try { stopping_?.Invoke(); }
            finally
            {
                try { renderView_.StopAnimation(); }
                finally
                {
                    try { renderView_.SuspendUpdate(true); }
                    finally { renderView_.Dispose(); }
                }
            }
        }
    }
}
