using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using SkiaSharp;
using Xunit;

namespace FunShot.Tests
{
    /// <summary>
    /// One phone for a test: the app and the phone stand-in loaded afresh (their own load context,
    /// as a new start of the app on the phone has), driven through PhoneHost's Host with typed
    /// commands. The camera and saved pictures are folders of the test's own.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private static int count;
        private object host;
        private MethodInfo run;

        public string Camera { get; } = Directory.CreateTempSubdirectory("camera").FullName;
        public string Pictures { get; } = Directory.CreateTempSubdirectory("pictures").FullName;

        public Phone(bool freshStorage = true, params SKColor[][] cameras)
        {
            if (freshStorage) ClearStorage();
            if (cameras.Length == 0) cameras = new[] { Quadrants };
            for (int i = 0; i < cameras.Length; i++) WritePicture(Path.Combine(Camera, "device" + i + ".png"), 640, 480, cameras[i]);
        }

        /// <summary>Red, green, blue and white quarters: top left, top right, bottom left, bottom right.</summary>
        public static readonly SKColor[] Quadrants = { SKColors.Red, new SKColor(0, 255, 0), SKColors.Blue, SKColors.White };

        public static void WritePicture(string file, int w, int h, SKColor[] quarters)
        {
            using var bmp = new SKBitmap(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    bmp.SetPixel(x, y, quarters.Length == 1 ? quarters[0] : quarters[(y < h / 2 ? 0 : 2) + (x < w / 2 ? 0 : 1)]);
            using var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
        }

        public static void ClearStorage()
        {
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (string f in store.GetFileNames()) store.DeleteFile(f);
        }

        /// <summary>Starts the app: a new load of the app and the stand-in, as the phone's start is.</summary>
        public Phone Start()
        {
            if (host != null) Assert.Empty(Errors);
            Environment.SetEnvironmentVariable("PHONE_CAMERA", Camera);
            Environment.SetEnvironmentVariable("PHONE_PICTURES", Pictures);
            var context = new PhoneContext("phone" + Interlocked.Increment(ref count));
            Type type = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll")).GetType("PhoneHost.Host");
            host = Activator.CreateInstance(type, new object[] { null });
            run = type.GetMethod("Do");
            type.GetMethod("Start").Invoke(host, null);
            return this;
        }

        /// <summary>Runs the commands; answers what the phone printed.</summary>
        public string Do(params string[] commands) => string.Join("\n", commands.Select(c => (string)run.Invoke(host, new object[] { c })));

        /// <summary>The shown elements' lines, without their numbers.</summary>
        public List<string> Show() => Do("show").Split('\n').Select(l => l.StartsWith("#") ? l.Substring(l.IndexOf(' ') + 1) : l).ToList();

        public bool Shows(string line) => Show().Any(l => l.Contains(line));

        /// <summary>Waits until the shown page has the line, as long as a few seconds.</summary>
        public void WaitFor(string line, int ms = 5000)
        {
            for (int waited = 0; !Shows(line); waited += 100)
            {
                if (waited > ms) Assert.Fail("never shown: " + line + "\n" + string.Join("\n", Show()));
                Do("wait 100");
            }
        }

        public IReadOnlyList<Exception> Errors => (IReadOnlyList<Exception>)host.GetType().GetProperty("Errors").GetValue(host);

        public bool Closed => (bool)host.GetType().GetProperty("Closed").GetValue(host);

        /// <summary>Writes the bitmap an Image shows and reads it back.</summary>
        public SKBitmap Picture(string element)
        {
            string file = Path.Combine(Pictures, "..", Path.GetRandomFileName() + ".png");
            Assert.Contains("saved", Do("save " + element + " " + file));
            return SKBitmap.Decode(file);
        }

        public void Dispose()
        {
            if (host != null && !Closed) Do("quit");
            Assert.Empty(Errors);
        }

        private class PhoneContext : AssemblyLoadContext
        {
            public PhoneContext(string name) : base(name) { }

            protected override Assembly Load(AssemblyName name)
            {
                string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name == "FunShot" || name.Name == "WindowsPhone" || name.Name == "PhoneHost" ? LoadFromAssemblyPath(file) : null;
            }
        }
    }
}
