// Stand-in for the phone's XNA parts (Microsoft.Xna.Framework.*): content files, a sound effect
// that reads its WAV and plays nowhere, and the media library kept in the PHONE_PICTURES folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        /// <summary>Closes the app.</summary>
        public void Exit() => PhoneStandIn.Phone.RequestExit();
        public void Dispose() { }
    }

    public static class TitleContainer
    {
        public static Stream OpenStream(string name) => File.OpenRead(PhoneStandIn.Phone.ContentPath(name));
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Does nothing; the XNA FrameworkDispatcher.Update is the call that lets XNA's audio and
        /// media run their pending work.
        /// </summary>
        public static void Update() { }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect : IDisposable
    {
        private SoundEffect(TimeSpan duration) { Duration = duration; }

        public TimeSpan Duration { get; }

        /// <summary>Reads a PCM WAV file's header and length.</summary>
        public static SoundEffect FromStream(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") throw new InvalidOperationException("Not a WAV file.");
            reader.ReadInt32();
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") throw new InvalidOperationException("Not a WAV file.");
            int byteRate = 0, dataLength = 0;
            while (stream.Position + 8 <= stream.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                if (id == "fmt ") { reader.ReadBytes(8); byteRate = reader.ReadInt32(); reader.ReadBytes(size - 12); }
                else if (id == "data") { dataLength = size; break; }
                else reader.ReadBytes(size);
            }
            return new SoundEffect(byteRate > 0 ? TimeSpan.FromSeconds((double)dataLength / byteRate) : TimeSpan.Zero);
        }

        /// <summary>
        /// Plays nothing and answers true every time; the XNA SoundEffect.Play sends the sound to
        /// the speaker and answers false when it cannot play it.
        /// </summary>
        public bool Play() => true;
        public void Dispose() { }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture : IDisposable
    {
        private readonly string file;
        internal Picture(string file) { this.file = file; }

        public string Name => Path.GetFileName(file);

        public Stream GetImage() => new MemoryStream(File.ReadAllBytes(file));

        /// <summary>The picture scaled to fit 200x200, as JPEG.</summary>
        public Stream GetThumbnail()
        {
            using (FileStream s = File.OpenRead(file))
            using (SKBitmap pic = Pictures.Decode(s))
            {
                double f = Math.Min(1, 200.0 / Math.Max(pic.Width, pic.Height));
                using (SKBitmap small = Pictures.Scale(pic, (int)(pic.Width * f), (int)(pic.Height * f)))
                using (SKData data = SKImage.FromBitmap(small).Encode(SKEncodedImageFormat.Jpeg, 85))
                    return new MemoryStream(data.ToArray());
            }
        }

        public void Dispose() { }
    }

    public sealed class PictureCollection : IDisposable
    {
        private readonly List<Picture> pictures;
        internal PictureCollection(List<Picture> pictures) { this.pictures = pictures; }
        public int Count => pictures.Count;
        public Picture this[int index] => pictures[index];
        public void Dispose() { }
    }

    /// <summary>The saved pictures are the files of the PHONE_PICTURES folder, in the order they were saved.</summary>
    public class MediaLibrary : IDisposable
    {
        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("PHONE_PICTURES");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Directory.GetCurrentDirectory(), "PhonePictures");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public PictureCollection SavedPictures => new PictureCollection(
            new DirectoryInfo(Folder).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal).Select(f => new Picture(f.FullName)).ToList());

        public Picture SavePicture(string name, Stream source)
        {
            string file = Path.Combine(Folder, Path.GetFileName(name));
            using (FileStream target = File.Create(file)) source.CopyTo(target);
            return new Picture(file);
        }

        public void Dispose() { }
    }
}
