// Stand-in for the program's quotes service (ClientConfig.FinancesApiUrl). It serves HTTP on
// 127.0.0.1 with the three requests the program makes, answered from a JSON data file that is read
// again on every request:
//   GET /ClientConfig                -> {"PollFrequency": <seconds>}
//   GET /stock?symbol=<SYMBOL>       -> {"data": {"marketPrice": ..., "fullName": ..., "currency": ...}}
//                                       or {"data": null} for a symbol the file doesn't hold
//   GET /crypto?exchange=Binance     -> {"data": [{"symbol": "BTCUSDT", "price": ...}, ...]}
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace FinancesApi
{
    public sealed class FinancesApiServer : IDisposable
    {
        private readonly TcpListener Listener;
        private readonly string DataFile;

        /// <summary>
        /// Port 0 takes a free port; Port tells which one after Start.
        /// </summary>
        public FinancesApiServer(int port, string dataFile)
        {
            Listener = new TcpListener(IPAddress.Loopback, port);
            DataFile = dataFile;
        }

        public int Port => ((IPEndPoint)Listener.LocalEndpoint).Port;

        public void Start()
        {
            Listener.Start();
            _ = AcceptAsync();
        }

        public void Dispose()
        {
            Listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await Listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                    // The headers are not needed.
                }
                string body;
                string status = "200 OK";
                try
                {
                    body = requestLine.Length > 1 ? Answer(requestLine[1]) : null;
                    if (body == null)
                    {
                        status = "404 Not Found";
                        body = "{}";
                    }
                }
                catch (Exception e)
                {
                    status = "500 Internal Server Error";
                    body = new JsonObject { ["error"] = e.Message }.ToJsonString();
                }
                byte[] content = Encoding.UTF8.GetBytes(body);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// The JSON answer to a request target such as "/stock?symbol=AAPL", or null when the
        /// path is none of the three.
        /// </summary>
        public string Answer(string target)
        {
            Uri uri = new Uri(new Uri("http://127.0.0.1/"), target);
            string query = Uri.UnescapeDataString(uri.Query.TrimStart('?'));
            string Parameter(string name)
            {
                foreach (string pair in query.Split('&'))
                {
                    string[] parts = pair.Split('=', 2);
                    if (parts.Length == 2 && parts[0] == name) return parts[1];
                }
                return "";
            }

            JsonNode data = JsonNode.Parse(File.ReadAllText(DataFile));
            switch (uri.AbsolutePath)
            {
                case "/ClientConfig":
                    // The program multiplies this by 1000 into a timer interval, which can't be 0.
                    int seconds = data["PollFrequency"]?.GetValue<int>() ?? 60;
                    return new JsonObject { ["PollFrequency"] = Math.Max(1, seconds) }.ToJsonString();
                case "/stock":
                    JsonNode stock = null;
                    foreach (var entry in data["stocks"]?.AsObject() ?? new JsonObject())
                    {
                        if (string.Equals(entry.Key, Parameter("symbol"), StringComparison.OrdinalIgnoreCase))
                        {
                            stock = entry.Value?.DeepClone();
                        }
                    }
                    return new JsonObject { ["data"] = stock }.ToJsonString();
                case "/crypto":
                    JsonNode prices = Parameter("exchange") == "Binance" ? data["crypto"]?.DeepClone() : null;
                    return new JsonObject { ["data"] = prices }.ToJsonString();
                default:
                    return null;
            }
        }
    }
}
