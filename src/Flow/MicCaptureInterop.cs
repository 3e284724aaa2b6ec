/*
 * Wraps a native capture library through P/Invoke and hides it behind availability checks. Init
 * calls the device count entry point once as a probe. If the library or that symbol is missing,
 * every wrapper returns an empty array, an empty string, 0 or false instead of calling native
 * code. Position takes a long, and Read takes an absolute long position plus a frame count, so
 * callers read the ring buffer by absolute position rather than by index. The native calls make no
 * ordering checks of their own.
 */
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using PageTurnEditor.Data;

namespace PageTurnEditor.Flow
{
    /// <summary>
    /// Native microphone capture bridge (PageTurnMicCapture.bundle, built by
    /// Tools/build_mic_capture_plugin.sh). Callers poll the bundle's ring
    /// buffer. A missing or stale (pre-PTCap_Read) bundle degrades to
    /// IsAvailable=false, and callers fall back to Unity's Microphone.
    /// </summary>
    public static class MicCaptureInterop
    {
        /// <summary>
        /// Whether the probe call succeeded; gates every native call below.
        /// </summary>
        static bool s_available;
        /// <summary>
        /// Set before probing, so a failed probe is not retried on every property access.
        /// </summary>
        static bool s_initialized;

        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_DeviceCount")]
        static extern int PTCap_DeviceCount();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_DeviceName")]
        static extern int PTCap_DeviceName(int index, StringBuilder outName, int cap);
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_DeviceRate")]
        static extern int PTCap_DeviceRate(int index);
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_DefaultDeviceName")]
        static extern int PTCap_DefaultDeviceName(StringBuilder outName, int cap);
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_Start")]
        static extern int PTCap_Start(string name, int ringSeconds);
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_Position")]
        static extern long PTCap_Position();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_Rate")]
        static extern int PTCap_Rate();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_RingFrames")]
        static extern int PTCap_RingFrames();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_IsRunning")]
        static extern int PTCap_IsRunning();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_ConfigChanged")]
        static extern int PTCap_ConfigChanged();
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_Read")]
        static extern int PTCap_Read(float[] dst, long fromAbs, int count);
        [DllImport("PageTurnMicCapture", EntryPoint = "PTCap_Stop")]
        static extern void PTCap_Stop();

        public static bool IsAvailable { get { Init(); return s_available; } }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void OnDomainLoad()
        {
            // Reset on load so availability is found again for each session instead of carrying
            // over from a stale static.
            s_initialized = false;
            s_available = false;
            Init();
        }

        static void Init()
        {
            if (s_initialized) return;
            // Any exception other than the two caught below escapes Init, and this flag is already
            // set by then, so the probe is not tried again.
            s_initialized = true;
            // A stale bundle (rebuilt without PTCap_Read) resolves the library
            // but not the new symbols — EntryPointNotFound means "rebuild me".
            try
            {
                PTCap_DeviceCount();
                s_available = true;
            }
            catch (System.EntryPointNotFoundException)
            {
                Debug.LogWarning("[VoiceMic] PageTurnMicCapture.bundle is missing or stale — rebuild it with Tools/build_mic_capture_plugin.sh and restart Unity. Falling back to Unity's Microphone.");
            }
            catch (System.DllNotFoundException)
            {
                Debug.LogWarning("[VoiceMic] PageTurnMicCapture.bundle not found — build it with Tools/build_mic_capture_plugin.sh and restart Unity. Falling back to Unity's Microphone.");
            }
        }

        public static string[] Devices()
        {
            Init();
            // An unavailable library yields an empty list rather than an exception.
            if (!s_available) return new string[0];
            int n = PTCap_DeviceCount();
            var list = new System.Collections.Generic.List<string>(n);
            // One buffer of capacity 256 is reused for every device. Length is cleared before each
            // call, and the capacity is passed as the limit.
            var sb = new StringBuilder(256);
            for (int i = 0; i < n; i++)
            {
                sb.Length = 0;
                PTCap_DeviceName(i, sb, sb.Capacity);
                // Devices whose name comes back empty are skipped, so the array can be shorter
                // than the native device count.
                if (sb.Length > 0) list.Add(sb.ToString());
            }
            return list.ToArray();
        }

        public static string DefaultDeviceName()
        {
            Init();
            if (!s_available) return "";
            var sb = new StringBuilder(256);
            PTCap_DefaultDeviceName(sb, sb.Capacity);
            return sb.ToString();
        }

        public static int Start(string deviceOrEmpty, int ringSeconds)
        {
            Init();
            if (!s_available) return 0;
            // A null device name is passed as an empty string. The native result is returned as
            // is, and 0 comes back when the library is unavailable.
            return PTCap_Start(deviceOrEmpty ?? "", ringSeconds);
        }

        /// <summary>
        /// These members don't call Init; they read the flag set by OnDomainLoad or an earlier
        /// Init. Before that they return 0 or false.
        /// </summary>
        public static long Position { get { return s_available ? PTCap_Position() : 0L; } }
        public static int Rate { get { return s_available ? PTCap_Rate() : 0; } }
        public static int RingFrames { get { return s_available ? PTCap_RingFrames() : 0; } }
        public static bool IsRunning { get { return s_available && PTCap_IsRunning() != 0; } }
        public static bool ConfigChanged { get { return s_available && PTCap_ConfigChanged() != 0; } }
        public static int Read(float[] dst, long fromAbs, int count)
        {
            return s_available ? PTCap_Read(dst, fromAbs, count) : 0;
        }
        public static void Stop() { if (s_available) PTCap_Stop(); }
    }
}
