using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace FunShot.Tests
{
    /// <summary>The relay server stand-in on a free loopback port, with three accounts; the phone's
    /// network reaches it as its proxy, as the README's start does with HTTP_PROXY.</summary>
    public sealed class Relay : IDisposable
    {
        private WebApplication app;

        public string Uploads { get; } = Directory.CreateTempSubdirectory("uploads").FullName;

        public Relay()
        {
            string accounts = Path.Combine(Uploads, "..", Path.GetRandomFileName());
            File.WriteAllLines(accounts, new[] { "photobucket alice@example.com secret", "picasa bob@example.com pw", "photobucket carol+x@example.com p&ss#1+" });
            app = MblogServer.Relay.Build(new[] { "--urls", "http://127.0.0.1:0", "--accounts", accounts, "--uploads", Uploads });
            app.StartAsync().Wait();
            string url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            WebRequest.DefaultWebProxy = new WebProxy(url);
        }

        public void Stop()
        {
            app?.StopAsync().Wait();
            app = null;
        }

        public void Dispose() => Stop();
    }
}
