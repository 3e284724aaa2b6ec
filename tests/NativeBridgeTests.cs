/*
 * Exercises the native bridges: trackpad pinch and scroll input is fed straight into the
 * TrackpadGestures library and read back through TrackpadPinchInterop, while microphone capture
 * and permission are read through their interop classes, with capture tests polling the position
 * until enough frames exist.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using PageTurnEditor.Flow;
using PageTurnEditor.Input;
using Xunit;

namespace PageTurnEditor.Tests
{
    public class NativeBridgeTests
    {
        // The stand-in device's inputs (stubs/native/TrackpadGestures.c).
        [DllImport("TrackpadGestures")] static extern void TrackpadGestures_FeedPinch(float delta, int active);
        [DllImport("TrackpadGestures")] static extern void TrackpadGestures_FeedScroll(int precise);

        [Fact]
        public void PinchDeltasAreConsumedOnceAndScrollsAreToldApart()
        {
            TrackpadPinchInterop.Init();
            TrackpadGestures_FeedPinch(0.25f, 1);
            TrackpadGestures_FeedPinch(0.5f, 1);

            // Both deltas add up to 0.75 and consuming clears them, so a second read gives 0.
            Assert.Equal(0.75f, TrackpadPinchInterop.ConsumePinchDelta());
            Assert.Equal(0f, TrackpadPinchInterop.ConsumePinchDelta());
            Assert.True(TrackpadPinchInterop.IsPinching());
            // The precise flag of the last scroll decides whether a scroll looks like a trackpad
            // one.
            TrackpadGestures_FeedScroll(1);
            Assert.True(TrackpadPinchInterop.ScrollLooksLikeTrackpad(new Vector2(0f, 1f)));
            TrackpadGestures_FeedScroll(0);
            Assert.False(TrackpadPinchInterop.ScrollLooksLikeTrackpad(new Vector2(0f, 1f)));
        }

        [Fact]
        public void AfterCleanupInitLoadsTheBundleAgain()
        {
            TrackpadPinchInterop.Init();
            TrackpadPinchInterop.Cleanup();
            // After Cleanup the fed pinch is not seen, and a new Init picks up input again.
            TrackpadGestures_FeedPinch(0.5f, 1);
            Assert.Equal(0f, TrackpadPinchInterop.ConsumePinchDelta());

            TrackpadPinchInterop.Init();
            TrackpadGestures_FeedPinch(0.5f, 1);

            Assert.Equal(0.5f, TrackpadPinchInterop.ConsumePinchDelta());
        }

        /// <summary>
        /// Polls every 5 ms until the capture position reaches frames, giving up after five seconds
        /// so that a stalled capture fails the assertions that follow instead of hanging.
        /// </summary>
        static void WaitForPosition(long frames)
        {
            var clock = Stopwatch.StartNew();
            while (MicCaptureInterop.Position < frames && clock.Elapsed.TotalSeconds < 5) Thread.Sleep(5);
        }

        [Fact]
        public void TheMicrophoneCapturesIntoTheRingAndIsReadBack()
        {
            string device = Assert.Single(MicCaptureInterop.Devices());
            Assert.Equal(device, MicCaptureInterop.DefaultDeviceName());

            Assert.Equal(1, MicCaptureInterop.Start("", 1));
            Assert.Equal(48000, MicCaptureInterop.RingFrames);
            WaitForPosition(480);
            var samples = new float[480];

            // The first 480 frames are read back by position, and some of them are not silent.
            Assert.Equal(480, MicCaptureInterop.Read(samples, 0, 480));
            Assert.Contains(samples, s => s != 0f);
            MicCaptureInterop.Stop();
            Assert.False(MicCaptureInterop.IsRunning);
        }

        [Fact]
        public void FramesThatLeftTheRingAreNotRead()
        {
            MicCaptureInterop.Start("", 1);
            // Once at least 48000 + 480 frames were captured, frames 0 to 479 lie more than a full
            // ring behind, so reading from 0 gives nothing while the newest 480 are all there.
            WaitForPosition(48000 + 480);

            Assert.Equal(0, MicCaptureInterop.Read(new float[480], 0, 480));
            Assert.Equal(480, MicCaptureInterop.Read(new float[480], MicCaptureInterop.Position - 480, 480));
            MicCaptureInterop.Stop();
        }

        [Fact]
        public void MicPermissionIsNotDeterminedUntilARequestGrantsIt()
        {
            Assert.Equal(MicPermissionInterop.Status.NotDetermined, MicPermissionInterop.Current);

            MicPermissionInterop.Request();

            Assert.Equal(MicPermissionInterop.Status.Authorized, MicPermissionInterop.Current);
        }
    }
}
