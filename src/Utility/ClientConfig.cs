/*
 * Serves one shared client configuration, starting from a default 60-second poll frequency until
 * LoadClientConfigAsync fetches and deserializes the finances API's "/ClientConfig" response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FenleZa.Utility;

public class ClientConfig
{
    public static readonly ClientConfig Instance = new();
    /// <summary>
    /// The quotes service: the FENLEZA_FINANCES_API_URL environment variable when it is set.
    /// </summary>
    public string FinancesApiUrl => Environment.GetEnvironmentVariable("FENLEZA_FINANCES_API_URL") ?? "https://finances.api.example";

    private ClientConfigResponse _defaultConfig = new() { PollFrequency = 60 };
    private ClientConfigResponse _config;
    /// <summary>
    /// Defaults apply while _config is null, whether before loading or if the response deserializes
    /// to null.
    /// </summary>
    public ClientConfigResponse Config => _config != null ? _config : _defaultConfig;
    /// <summary>
    /// Converts seconds to milliseconds, so 60 becomes 60000.
    /// </summary>
    public int PollFrequency => Config.PollFrequency * 1000;

    private ClientConfig() { }

    public async Task LoadClientConfigAsync()
    {
        // An HTTP error or the 10-second timeout throws and leaves _config unchanged.
        string res = await new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) }
            .GetStringAsync(FinancesApiUrl + "/ClientConfig");
        _config = JsonConvert.DeserializeObject<ClientConfigResponse>(res);
    }

    public class ClientConfigResponse
    {
        public int PollFrequency { get; set; }
    }
}
