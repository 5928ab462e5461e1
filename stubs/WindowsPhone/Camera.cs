// Stand-in for the phone's camera (System.Windows.Media capture types, Microsoft.Devices): each
// device shows one picture from the PHONE_CAMERA folder (or a generated one) as 640x480 frames,
// sent to the attached sinks about every 100 ms on a thread of their own.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media
{
    public enum CaptureState { Stopped, Started, Failed }
    public enum SampleAllocationMode { ReuseBuffer, NewBufferPerSample }

    public class VideoFormat
    {
        internal VideoFormat(int width, int height) { PixelWidth = width; PixelHeight = height; }
        public int PixelWidth { get; }
        public int PixelHeight { get; }
    }

    public class VideoCaptureDevice
    {
        internal const int Width = 640, Height = 480;
        private byte[] frame;
        internal string File;

        public string FriendlyName { get; internal set; }

        /// <summary>The device's picture as one frame: 640x480, bytes B, G, R, A.</summary>
        internal byte[] Frame
        {
            get
            {
                if (frame != null) return frame;
                int[] pixels;
                if (File != null)
                {
                    using (FileStream s = System.IO.File.OpenRead(File))
                    using (SKBitmap pic = Pictures.Decode(s))
                    using (SKBitmap sized = Pictures.Scale(pic, Width, Height))
                        pixels = Pictures.ToPixels(sized);
                }
                else
                {
                    pixels = new int[Width * Height];
                    for (int y = 0; y < Height; y++)
                        for (int x = 0; x < Width; x++)
                            pixels[y * Width + x] = unchecked((int)0xFF000000) | (x * 255 / Width << 16) | (y * 255 / Height << 8) | 128;
                }
                var bytes = new byte[pixels.Length * 4];
                Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
                return frame = bytes;
            }
        }
    }

    public static class CaptureDeviceConfiguration
    {
        /// <summary>One device a picture in PHONE_CAMERA, in name order; one generated device without it.</summary>
        public static ReadOnlyCollection<VideoCaptureDevice> GetAvailableVideoCaptureDevices()
        {
            string folder = Environment.GetEnvironmentVariable("PHONE_CAMERA");
            var devices = new List<VideoCaptureDevice>();
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder).Where(IsPicture).OrderBy(f => f, StringComparer.Ordinal))
                    devices.Add(new VideoCaptureDevice { File = file, FriendlyName = devices.Count == 0 ? "Back camera" : "Front camera" });
            }
            if (devices.Count == 0) devices.Add(new VideoCaptureDevice { FriendlyName = "Back camera" });
            return new ReadOnlyCollection<VideoCaptureDevice>(devices);
        }

        private static bool IsPicture(string f)
        {
            string ext = Path.GetExtension(f).ToLowerInvariant();
            return ext == ".jpg" || ext == ".jpeg" || ext == ".png";
        }

        /// <summary>
        /// Access here is always granted, with no prompt; in Silverlight, AllowedDeviceAccess
        /// reports whether the user has already consented, and RequestDeviceAccess asks the user
        /// and may return false.
        /// </summary>
        public static bool AllowedDeviceAccess => true;
        public static bool RequestDeviceAccess() => true;
    }

    public class CaptureImageCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal CaptureImageCompletedEventArgs(WriteableBitmap image) : base(null, false, null) { Result = image; }
        public WriteableBitmap Result { get; }
    }

    public class CaptureSource
    {
        internal static readonly List<CaptureSource> Running = new List<CaptureSource>();
        internal readonly List<VideoSink> Sinks = new List<VideoSink>();
        private Thread sender;
        private volatile bool running;

        public VideoCaptureDevice VideoCaptureDevice { get; set; }
        public CaptureState State { get; private set; }
        public event EventHandler<CaptureImageCompletedEventArgs> CaptureImageCompleted;

        public void Start()
        {
            if (State == CaptureState.Started) return;
            VideoCaptureDevice device = VideoCaptureDevice ?? throw new InvalidOperationException("No capture device.");
            State = CaptureState.Started;
            lock (Running) Running.Add(this);
            foreach (VideoSink sink in Sinks.ToList())
            {
                sink.OnCaptureStarted();
                sink.OnFormatChange(new VideoFormat(VideoCaptureDevice.Width, VideoCaptureDevice.Height));
            }
            running = true;
            // Every sample passes the same array that the device caches, whatever AllocationMode
            // says, so sinks that ask for NewBufferPerSample still get one shared buffer, unlike
            // the phone, which gives a fresh buffer per sample in that mode.
            byte[] frame = device.Frame;
            sender = new Thread(() =>
            {
                long time = 0;
                while (running)
                {
                    foreach (VideoSink sink in SinksNow()) sink.OnSample(time, 1000000, frame);
                    Thread.Sleep(100);
                    time += 1000000;
                }
            }) { IsBackground = true, Name = "camera" };
            sender.Start();
        }

        private VideoSink[] SinksNow() { lock (Sinks) return Sinks.ToArray(); }

        public void Stop()
        {
            if (State != CaptureState.Started) return;
            running = false;
            sender?.Join();
            State = CaptureState.Stopped;
            lock (Running) Running.Remove(this);
            foreach (VideoSink sink in SinksNow()) sink.OnCaptureStopped();
        }

        /// <summary>Answers on the UI thread with the device's current frame.</summary>
        public void CaptureImageAsync()
        {
            VideoCaptureDevice device = VideoCaptureDevice;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var wb = new WriteableBitmap(VideoCaptureDevice.Width, VideoCaptureDevice.Height);
                Buffer.BlockCopy(device.Frame, 0, wb.Pixels, 0, wb.Pixels.Length * 4);
                CaptureImageCompleted?.Invoke(this, new CaptureImageCompletedEventArgs(wb));
            });
        }

        internal static void StopAll()
        {
            CaptureSource[] all;
            lock (Running) all = Running.ToArray();
            foreach (CaptureSource s in all) s.Stop();
        }
    }

    public abstract class VideoSink
    {
        private CaptureSource source;

        public CaptureSource CaptureSource
        {
            get => source;
            set
            {
                if (source != null) lock (source.Sinks) source.Sinks.Remove(this);
                source = value;
                if (value != null) lock (value.Sinks) value.Sinks.Add(this);
            }
        }

        public SampleAllocationMode AllocationMode { get; set; }

        protected internal abstract void OnCaptureStarted();
        protected internal abstract void OnCaptureStopped();
        protected internal abstract void OnFormatChange(VideoFormat videoFormat);
        protected internal abstract void OnSample(long sampleTimeInHundredNanoseconds, long frameDurationInHundredNanoseconds, byte[] sampleData);
    }
}

namespace Microsoft.Devices
{
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;

        internal static void PressShutter() => ShutterKeyPressed?.Invoke(null, EventArgs.Empty);
    }
}

namespace Microsoft.Devices
{
    public abstract class Camera : IDisposable
    {
        /// <summary>
        /// Disposing releases nothing in this stub, whereas disposing the phone's camera frees the
        /// device.
        /// </summary>
        public void Dispose() { }
    }
}
