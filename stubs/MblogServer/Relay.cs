// Stand-in for the photo-sharing relay server that MobileBlogService talks to, written from what
// the app sends and reads. Every answer is <response status="ok|failure">; a request that needs a
// signed-in account and has none fails with code 101. A phone is known by its imeiNo header.
// Settings: --urls (loopback), --accounts FILE (lines "site user password"), --uploads DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MblogServer
{
    public class Album
    {
        public string Id;
        public string Title;
        public int PhotoCount;
    }

    public static class Relay
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>The relay on the addresses that --urls names (http://127.0.0.1:5080 by default).</summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
            string accountsFile = builder.Configuration["accounts"];
            string uploads = Path.GetFullPath(builder.Configuration["uploads"] ?? "uploads");
            var accounts = accountsFile == null ? new List<string[]>()
                : File.ReadAllLines(accountsFile).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length == 3).ToList();
            var signedIn = new Dictionary<(string phone, string site), string>();
            var albums = new Dictionary<(string site, string user), List<Album>>();
            var gate = new object();

            WebApplication app = builder.Build();

            string Phone(HttpRequest r) => r.Headers["imeiNo"].ToString();
            string User(HttpRequest r, string site)
            {
                lock (gate) return signedIn.TryGetValue((Phone(r), site), out string user) ? user : null;
            }
            List<Album> AlbumsOf(string site, string user)
            {
                lock (gate) return albums.TryGetValue((site, user), out var list) ? list : albums[(site, user)] = new List<Album>();
            }

            // Sign-in and sign-out take their fields from the form body.
            app.MapPost("/mblog/v1/auth/login", async (HttpRequest r) =>
            {
                IFormCollection form = await r.ReadFormAsync();
                string site = form["site"], userId = form["userId"], password = form["password"];
                if (!accounts.Any(a => a[0] == site && a[1] == userId && a[2] == password))
                    return Failure("102", "The e-mail address or password is incorrect.");
                lock (gate) signedIn[(Phone(r), site)] = userId;
                return Ok("");
            });

            app.MapPost("/mblog/v1/auth/logincheck", (HttpRequest r, string site) =>
                User(r, site) == null ? NotSignedIn() : Ok("<user>" + SecurityElement.Escape(User(r, site)) + "</user>"));

            app.MapPost("/mblog/v1/auth/logout", async (HttpRequest r) =>
            {
                string site = (await r.ReadFormAsync())["site"];
                lock (gate) if (!signedIn.Remove((Phone(r), site))) return NotSignedIn();
                return Ok("");
            });

            // The site's own sign-in through the browser: its page, opened by the phone's browser,
            // signs that phone in and redirects to a URL with loginSuccess.
            app.MapPost("/mblog/v1/oauth/login", (HttpRequest r, string site) =>
                Ok("<call_back_url>" + SecurityElement.Escape("http://" + r.Host + "/mblog/v1/oauth/authorize?site=" + Uri.EscapeDataString(site) + "&phone=" + Uri.EscapeDataString(Phone(r))) + "</call_back_url>"));

            app.MapGet("/mblog/v1/oauth/authorize", (string site, string phone) =>
            {
                string user = accounts.FirstOrDefault(a => a[0] == site)?[1] ?? site + " user";
                lock (gate) signedIn[(phone, site)] = user;
                return Results.Redirect("/mblog/v1/oauth/loginSuccess?site=" + Uri.EscapeDataString(site));
            });

            app.MapGet("/mblog/v1/oauth/loginSuccess", (string site) =>
                Results.Content("<html><body>Signed in to " + SecurityElement.Escape(site) + ".</body></html>", "text/html"));

            app.MapPost("/mblog/v1/albums", (HttpRequest r, string site) =>
            {
                string user = User(r, site);
                if (user == null) return NotSignedIn();
                lock (gate) return Ok(string.Concat(AlbumsOf(site, user).Select(a =>
                    "<album id=\"" + a.Id + "\"><title>" + SecurityElement.Escape(a.Title) + "</title><photoCount>" + a.PhotoCount + "</photoCount></album>")));
            });

            app.MapPost("/mblog/v1/mkalbum", (HttpRequest r, string site, string albumName) =>
            {
                string user = User(r, site);
                if (user == null) return NotSignedIn();
                var album = new Album { Title = albumName };
                lock (gate)
                {
                    List<Album> list = AlbumsOf(site, user);
                    album.Id = "album" + (list.Count + 1);
                    list.Add(album);
                }
                return Ok("<album id=\"" + album.Id + "\"/>");
            });

            app.MapPost("/mblog/v1/upload", async (HttpRequest r) =>
            {
                var body = new MemoryStream();
                await r.Body.CopyToAsync(body);
                string boundary = r.ContentType?.Split("boundary=").ElementAtOrDefault(1);
                if (boundary == null) return Failure("103", "The upload is not multipart.");
                Dictionary<string, Part> parts = Multipart.Read(body.ToArray(), boundary);
                string site = parts.TryGetValue("site", out Part s) ? s.Text : null;
                string user = site == null ? null : User(r, site);
                if (user == null) return NotSignedIn();
                if (!parts.TryGetValue("photo", out Part photo) || photo.FileName == null) return Failure("103", "No photo in the upload.");
                Album album;
                lock (gate) album = AlbumsOf(site, user).FirstOrDefault(a => a.Id == parts.GetValueOrDefault("albumId")?.Text);
                if (album == null) return Failure("104", "No such album.");
                string folder = Path.Combine(uploads, Safe(site), Safe(user), Safe(album.Title));
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, Safe(Path.GetFileName(photo.FileName)));
                await File.WriteAllBytesAsync(file, photo.Data);
                await File.WriteAllTextAsync(file + ".title.txt", parts.GetValueOrDefault("title")?.Text ?? "");
                lock (gate) album.PhotoCount++;
                return Ok("<photo album=\"" + album.Id + "\"/>");
            });

            return app;
        }

        /// <summary>A name made fit for one folder or file name.</summary>
        private static string Safe(string name)
        {
            string safe = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return safe.Trim('.').Length == 0 ? "_" : safe;
        }

        private static IResult Ok(string content) => Xml("<response status=\"ok\">" + content + "</response>");

        private static IResult NotSignedIn() => Failure("101", "Not signed in.");

        private static IResult Failure(string code, string message)
            => Xml("<response status=\"failure\"><error code=\"" + code + "\">" + SecurityElement.Escape(message) + "</error></response>");

        private static IResult Xml(string text) => Results.Content(text, "text/xml", Encoding.UTF8);
    }

    public class Part
    {
        public string FileName;
        public byte[] Data;
        public string Text => Encoding.UTF8.GetString(Data);
    }

    /// <summary>Reads the multipart body the app builds; its lines may end in LF or CRLF.</summary>
    public static class Multipart
    {
        public static Dictionary<string, Part> Read(byte[] body, string boundary)
        {
            var parts = new Dictionary<string, Part>();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            List<int> marks = new List<int>();
            for (int i = IndexOf(body, delimiter, 0); i >= 0; i = IndexOf(body, delimiter, i + delimiter.Length)) marks.Add(i);
            for (int m = 0; m + 1 < marks.Count; m++)
            {
                int start = marks[m] + delimiter.Length, end = marks[m + 1];
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\n\n"), start, end);
                int gap = 2;
                int crlf = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start, end);
                if (crlf >= 0 && (headerEnd < 0 || crlf < headerEnd)) { headerEnd = crlf; gap = 4; }
                if (headerEnd < 0) continue;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + gap, dataEnd = end;
                if (dataEnd > dataStart && body[dataEnd - 1] == '\n') dataEnd--;
                if (dataEnd > dataStart && body[dataEnd - 1] == '\r') dataEnd--;
                string name = Attribute(headers, "name");
                if (name == null) continue;
                parts[name] = new Part { FileName = Attribute(headers, "filename"), Data = body[dataStart..dataEnd] };
            }
            return parts;
        }

        private static string Attribute(string headers, string key)
        {
            string marker = " " + key + "=\"";
            int at = headers.IndexOf(marker, StringComparison.Ordinal);
            if (at < 0) marker = ";" + key + "=\"";
            at = headers.IndexOf(marker, StringComparison.Ordinal);
            if (at < 0) return null;
            at += marker.Length;
            return headers.Substring(at, headers.IndexOf('"', at) - at);
        }

        private static int IndexOf(byte[] data, byte[] what, int from, int to = -1)
        {
            if (to < 0) to = data.Length;
            for (int i = from; i <= to - what.Length; i++)
            {
                int k = 0;
                while (k < what.Length && data[i + k] == what[k]) k++;
                if (k == what.Length) return i;
            }
            return -1;
        }
    }
}
