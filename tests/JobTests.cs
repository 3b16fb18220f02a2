using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TeltaTro.MiPro.MiGeocode;
using Xunit;

namespace TeltaTro.MiPro.MIGGAClient.Tests
{
    // The jobs end to end: the plug-in loaded through MEF as the host loads it, against the stand-in server.
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Composed through MEF from the output folder for each test instance; if the plug-in
        /// assembly is not there, every test fails while the class is being built.
        /// </summary>
        private readonly IGeocodeClient client = Host.Program.LoadClient(AppContext.BaseDirectory);
        private readonly List<HttpListener> servers = new List<HttpListener>();

        public void Dispose()
        {
            servers.ForEach(server => server.Close());
        }

        private string StartServer(string account = null, string password = null)
        {
            var prefix = "http://127.0.0.1:" + FreePort() + "/";
            servers.Add(GeocodeServer.Program.Start(prefix, account, password,
                Path.Combine(AppContext.BaseDirectory, "addresses.csv"), Path.Combine(AppContext.BaseDirectory, "capabilities.json")));
            return prefix.TrimEnd('/');
        }

        /// <summary>
        /// Port 0 lets the system pick a free loopback port. The listener stops at once, so the
        /// number is handed out with nothing listening on it, which the not-listening test relies
        /// on.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static IEnumerable<IGeocodeRequest> Addresses()
        {
            return new List<IGeocodeRequest>
            {
                new ManagedGeocodeRequest { AddressLine1 = "9 Nowhere Rd", Country = "USA" },
                new ManagedGeocodeRequest { AddressLine1 = "1 main st", Municipality = "Springfield", Country = "USA", CustomFields = { { "apartment", "4B" } } }
            };
        }

        [Fact]
        public void LoadsAndReadsCapabilities()
        {
            var supportedGeocodeTypes = new Dictionary<int, bool>();
            var capabilities = client.GetCapabilities(new ManagedServerInfo { ServerUri = StartServer() }, out var coreVersion, ref supportedGeocodeTypes).ToList();

            Assert.Equal("1.0.0 (stand-in)", coreVersion);
            Assert.Equal(new[] { 0, 1, 4 }, supportedGeocodeTypes.Where(t => t.Value).Select(t => t.Key).OrderBy(t => t));
            Assert.Equal(7, supportedGeocodeTypes.Count);
            Assert.Equal(new[] { "USA", "GBR" }, capabilities.Select(c => c.Country));
            Assert.Equal(new[] { "ADDRESS", "POSTAL", "GEOGRAPHIC" }, capabilities[1].AllowedGeocodeTypes);
            Assert.Equal("FIRM_NAME", capabilities[0].CustomInputFields.Single().Name);
            Assert.Equal("Property reference number", capabilities[1].CustomOutputFields.Single().Description);
        }

        [Fact]
        public void GeocodesAListOfAddresses()
        {
            var responses = client.Geocode(new ManagedServerInfo { ServerUri = StartServer() }, Addresses(), new ManagedGeocodeConstraints());

            var response = Assert.Single(responses);
            // These values come from the matched CSV row, not from the input: "1 main st" is sent
            // and "1 MAIN ST" comes back.
            Assert.Equal(("1", "S8HPNTSCZA", "1 MAIN ST", "SPRINGFIELD"), (response.InputKeyValue, response.MatchCode, response.FormattedAddress, response.Municipality));
            Assert.Equal((-89.6501, 39.8017, "epsg:4326"), (response.X, response.Y, response.SrsName));
            Assert.Equal("SPRINGFIELD IL 62701", response.AdditionalFields["formattedLocationAddress"]);
            Assert.Equal("MAIN ST", response.AdditionalFields["streetName"]);
            Assert.Equal("4B", response.AdditionalFields["apartment"]);
        }

        [Fact]
        public void SignsInWithAnEncryptedPassword()
        {
            var serverInfo = new ManagedServerInfo
            {
                ServerUri = StartServer("alice", "geo-pass"),
                AccountId = "alice",
                IsPasswordEncrypted = true,
                AccountPassword = "3306BC5420F8E264DC7F355723987A54F71D0140658F87670065F039A9085CFC"
            };

            Assert.Equal("1", Assert.Single(client.Geocode(serverInfo, Addresses(), new ManagedGeocodeConstraints())).InputKeyValue);
        }

        [Fact]
        public void WrongPasswordGivesNull()
        {
            var serverInfo = new ManagedServerInfo { ServerUri = StartServer("alice", "geo-pass"), AccountId = "alice", AccountPassword = "wrong" };

            Assert.Null(client.Geocode(serverInfo, Addresses(), new ManagedGeocodeConstraints()));
        }

        [Fact]
        public void SchemeOtherThanHttpThrowsFromCapabilities()
        {
            var supportedGeocodeTypes = new Dictionary<int, bool>();
            // A non-HTTP scheme throws, whereas an HTTP address with no server behind it gives
            // null.
            Assert.Throws<UriFormatException>(() => client.GetCapabilities(new ManagedServerInfo { ServerUri = "ftp://127.0.0.1" }, out _, ref supportedGeocodeTypes));
        }

        [Fact]
        public void ServerNotListeningOrAddressWithoutCountryGivesNull()
        {
            var serverInfo = new ManagedServerInfo { ServerUri = "http://127.0.0.1:" + FreePort() };
            var supportedGeocodeTypes = new Dictionary<int, bool>();
            Assert.Null(client.GetCapabilities(serverInfo, out _, ref supportedGeocodeTypes));
            Assert.Null(client.Geocode(serverInfo, Addresses(), new ManagedGeocodeConstraints()));
            serverInfo.ServerUri = StartServer();
            // Even with a live server, an address without Country gives null.
            Assert.Null(client.Geocode(serverInfo, new ManagedGeocodeRequest { AddressLine1 = "1 Main St" }, new ManagedGeocodeConstraints()));
        }
    }
}
