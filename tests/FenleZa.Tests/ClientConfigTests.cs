/*
 * Checks, in one ordered test, that the shared ClientConfig instance starts with a PollFrequency
 * of 60000 and keeps it when a load fails with HttpRequestException. It then checks that the
 * instance takes the server's value after a successful load and keeps that value after a later
 * failed load. A local FinancesApiServer serves a temporary data file whose PollFrequency is 15,
 * and the test expects 15000 afterwards. Each load's address comes from the
 * FENLEZA_FINANCES_API_URL environment variable, which the test sets before every call and
 * restores at the end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenleZa.Utility;
using FinancesApi;
using Xunit;

namespace FenleZa.Tests
{
    public class ClientConfigTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS assign an unused loopback port; the listener is stopped
        /// before returning, so nothing listens there and a request to that port fails.
        /// </summary>
        private static int FreeLoopbackPort()
        {
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // ClientConfig is one instance for the whole program, so its states are checked in order
        // in one test.
        [Fact]
        public async Task PollFrequencyComesFromTheServerAndAFailedLoadKeepsIt()
        {
            string dataFile = Path.GetTempFileName();
            string before = Environment.GetEnvironmentVariable("FENLEZA_FINANCES_API_URL");
            try
            {
                File.WriteAllText(dataFile, "{\"PollFrequency\": 15, \"stocks\": {}, \"crypto\": []}");
                using FinancesApiServer server = new(0, dataFile);
                server.Start();

                // No load has run yet in this test, so this reads the starting value.
                Assert.Equal(60000, ClientConfig.Instance.PollFrequency);

                Environment.SetEnvironmentVariable("FENLEZA_FINANCES_API_URL", "http://127.0.0.1:" + FreeLoopbackPort());
                // Loading from a port with no listener must throw and must leave the earlier value
                // in place.
                await Assert.ThrowsAsync<HttpRequestException>(() => ClientConfig.Instance.LoadClientConfigAsync());
                Assert.Equal(60000, ClientConfig.Instance.PollFrequency);

                // The server was built with port 0, so its actual port is read from server.Port.
                Environment.SetEnvironmentVariable("FENLEZA_FINANCES_API_URL", "http://127.0.0.1:" + server.Port);
                await ClientConfig.Instance.LoadClientConfigAsync();
                Assert.Equal(15000, ClientConfig.Instance.PollFrequency);

                Environment.SetEnvironmentVariable("FENLEZA_FINANCES_API_URL", "http://127.0.0.1:" + FreeLoopbackPort());
                await Assert.ThrowsAsync<HttpRequestException>(() => ClientConfig.Instance.LoadClientConfigAsync());
                Assert.Equal(15000, ClientConfig.Instance.PollFrequency);
            }
            finally
            {
                // Runs even when an assertion fails; setting null removes the variable if it was
                // unset before.
                Environment.SetEnvironmentVariable("FENLEZA_FINANCES_API_URL", before);
                File.Delete(dataFile);
            }
        }
    }
}
