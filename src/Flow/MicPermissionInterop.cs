/*
 * Exposes the platform microphone permission through three native calls, guarded by a probe that
 * runs once. Init calls the status entry point. If that fails, Current reports Unknown, and
 * Request and OpenSettings do nothing. Current converts the native integer into the Status enum on
 * every read, so it always reflects the latest native answer rather than a cached one.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Flow
{
    /// <summary>
    /// Native macOS microphone-permission bridge (PageTurnMicPermission.bundle,
    /// built by Tools/build_mic_permission_plugin.sh).
    /// </summary>
    public static class MicPermissionInterop
    {
        static bool s_available;
        static bool s_initialized;

        [DllImport("PageTurnMicPermission", EntryPoint = "PTMic_AuthStatus")]
        static extern int PTMic_AuthStatus();
        [DllImport("PageTurnMicPermission", EntryPoint = "PTMic_RequestAccess")]
        static extern void PTMic_RequestAccess();
        [DllImport("PageTurnMicPermission", EntryPoint = "PTMic_OpenSettings")]
        static extern void PTMic_OpenSettings();

        public static bool IsAvailable { get { Init(); return s_available; } }
        /// <summary>
        /// Requesting is allowed exactly when the library loaded; there is no separate check.
        /// </summary>
        public static bool CanRequest { get { return IsAvailable; } }

        /// <summary>Statics can survive into the next play session — clear the
        /// cache and check the bundle again.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void OnDomainLoad()
        {
            s_initialized = false;
            s_available = false;
            Init();
        }

        static void Init()
        {
            if (s_initialized) return;
            // Set before probing, so a missing library is reported once per load and not on every
            // status read.
            s_initialized = true;
            // A stale bundle (rebuilt without the new symbol) resolves the
            // library but not the entry point.
            try
            {
                PTMic_AuthStatus();
                s_available = true;
            }
            catch (System.EntryPointNotFoundException)
            {
                Debug.LogWarning("[VoiceMic] PageTurnMicPermission.bundle is missing or stale — rebuild it with Tools/build_mic_permission_plugin.sh and restart Unity.");
            }
            catch (System.DllNotFoundException)
            {
                Debug.LogWarning("[VoiceMic] PageTurnMicPermission.bundle not found — build it with Tools/build_mic_permission_plugin.sh and restart Unity.");
            }
        }

        public static Status Current
        {
            get
            {
                Init();
                // Unknown is returned only when the library is unavailable, never for a native
                // value.
                if (!s_available) return Status.Unknown;
                // Native 1, 2 and 3 map to Restricted, Denied and Authorized. Any other value,
                // including 0, becomes NotDetermined.
                switch (PTMic_AuthStatus())
                {
                    case 1: return Status.Restricted;
                    case 2: return Status.Denied;
                    case 3: return Status.Authorized;
                    default: return Status.NotDetermined;
                }
            }
        }

        public static void Request()
        {
            // Goes through CanRequest, which runs Init.
            if (!CanRequest) return;
            PTMic_RequestAccess();
        }

        public static void OpenSettings()
        {
            Init();
            if (!s_available) return;
            PTMic_OpenSettings();
        }

        /// <summary>
        /// Unknown is the first member, so it is also the enum's default value.
        /// </summary>
        public enum Status
        {
            Unknown,
            NotDetermined,
            Restricted,
            Denied,
            Authorized
        }
    }
}
