using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace PageTurnEditor.Input
{
    /// <summary>
    /// P/Invoke wrapper for trackpad gesture events on macOS.
    /// Also exposes the NSEvent.hasPreciseScrollingDeltas flag, which is the
    /// only reliable way to tell a two-finger trackpad scroll from a mouse
    /// wheel click on macOS.
    /// Gracefully falls back (always false / always wheel) if not available.
    /// </summary>
    public static class TrackpadPinchInterop
    {
        // P/Invoke declarations
        [DllImport("TrackpadGestures")]
        private static extern void TrackpadGestures_Init();

        [DllImport("TrackpadGestures")]
        private static extern float TrackpadGestures_ConsumePinchDelta();

        [DllImport("TrackpadGestures")]
        private static extern int TrackpadGestures_IsPinching();

        [DllImport("TrackpadGestures")]
        private static extern int TrackpadGestures_WasLastScrollPrecise();

        [DllImport("TrackpadGestures")]
        private static extern void TrackpadGestures_Cleanup();

        private static bool s_available;
        private static bool s_initialized;
        private static bool s_scrollFingerprintAvailable;

        public static bool DebugLogScrollClassification;

        public static bool IsAvailable => s_available;

        /// <summary>
        /// Reset static state on domain reload so the editor re-initializes the plugin.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void OnDomainLoad()
        {
            s_initialized = false;
            s_available = false;
            Init();
        }

        public static void Init()
        {
            // Runs at most once until Cleanup or a domain load clears the flag; a failed load is
            // not retried.
            if (s_initialized) return;
            s_initialized = true;

            try
            {
                TrackpadGestures_Init();
                s_available = true;
                try
                {
                    // Probes the newer export once here; an EntryPointNotFoundException marks only
                    // the fingerprint as missing, while pinch support stays on.
                    TrackpadGestures_WasLastScrollPrecise();
                    s_scrollFingerprintAvailable = true;
                }
                catch (EntryPointNotFoundException)
                {
                    s_scrollFingerprintAvailable = false;
                    Debug.LogWarning("[TrackpadPinchInterop] The loaded TrackpadGestures bundle predates the scroll fingerprint — a native bundle only reloads on editor RESTART. Quit and reopen Unity. Until then, every scroll is treated as trackpad (two-finger pan works; a mouse wheel will pan too).");
                }
                // The quit handler is attached only when the plugin loaded, so Cleanup is never
                // called into a missing library.
                Application.quitting += OnQuitting;
            }
            catch (DllNotFoundException)
            {
                Debug.LogWarning("[TrackpadPinchInterop] Native plugin not found. Falling back to Cmd+scroll zoom.");
                s_available = false;
            }
            catch (EntryPointNotFoundException ex)
            {
                Debug.LogWarning("[TrackpadPinchInterop] Plugin entry point missing: " + ex.Message + ". Falling back to Cmd+scroll zoom.");
                s_available = false;
            }
        }

        /// <summary>
        /// Consume accumulated pinch delta since last call.
        /// Returns 0 if not available or no pinch activity.
        /// </summary>
        public static float ConsumePinchDelta()
        {
            // Returns 0 before calling native code, so callers need no availability check.
            if (!s_available) return 0f;
            return TrackpadGestures_ConsumePinchDelta();
        }

        /// <summary>
        /// Whether a native pinch gesture is currently in progress.
        /// Always false if plugin not available.
        /// </summary>
        public static bool IsPinching()
        {
            if (!s_available) return false;
            return TrackpadGestures_IsPinching() != 0;
        }

        /// <summary>
        /// Whether the last recorded scroll event came from a trackpad
        /// (two-finger swipe) rather than a discrete mouse-wheel click.
        /// Always false if the native plugin or its scroll fingerprint is not available.
        /// </summary>
        public static bool WasLastScrollPrecise()
        {
            // Returns false here, which reads as wheel, while ScrollLooksLikeTrackpad returns true
            // in the same case.
            if (!s_available || !s_scrollFingerprintAvailable) return false;
            return TrackpadGestures_WasLastScrollPrecise() != 0;
        }

        /// <summary>
        /// Classifies a scroll as trackpad (pan) or wheel (zoom).
        /// False without the plugin; true when the plugin lacks the scroll fingerprint.
        /// </summary>
        public static bool ScrollLooksLikeTrackpad(Vector2 scroll)
        {
            bool isTrackpad;
            if (!s_available)
                isTrackpad = false;
            else if (!s_scrollFingerprintAvailable)
                isTrackpad = true;
            else
                isTrackpad = TrackpadGestures_WasLastScrollPrecise() != 0;

            if (DebugLogScrollClassification)
            {
                Debug.Log(string.Format("[TrackpadPinchInterop] scroll={0} → {1} ", scroll, isTrackpad ? "trackpad (pan)" : "wheel (zoom)")
                          + string.Format("(plugin={0}, fingerprint={1})", s_available, s_scrollFingerprintAvailable));
            }
            return isTrackpad;
        }

        public static void Cleanup()
        {
            // Does nothing if the plugin never loaded; after it runs, Init can load it again.
            if (!s_available) return;
            TrackpadGestures_Cleanup();
            s_initialized = false;
            s_available = false;
        }

        private static void OnQuitting()
        {
            Cleanup();
        }
    }
}
