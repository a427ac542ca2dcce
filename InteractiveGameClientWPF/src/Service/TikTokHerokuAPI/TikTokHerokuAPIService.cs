/*
 * Calls two authenticated backend endpoints, each through a fresh HTTP client built from the
 * caller's guid and disposed after use. The sign-data call maps the snake_case JSON into the
 * public SignData. It throws on an empty body or a non-success status. The status call reports
 * only whether the response status was a success.
 */
using System.Threading.Tasks;
using HelperIO;
using Newtonsoft.Json;

namespace InteractiveGameClientWPF.Service.TikTokHerokuAPI;

public class TikTokHerokuAPIService
{
    /// <summary>
    /// Field names equal the response's JSON keys, which Json.NET binds to directly.
    /// </summary>
    private class NetSignData
    {
        public string sign_key;
        public string sign_server;
    }

    public class SignData
    {
        public string signKey;
        public string signServer;
    }

    public async Task<SignData> GetTikTokSignData(string guid)
    {
        using var cl = HerokuHelper.GetHttpClientWithAuth(guid);
        string url = HerokuHelper.BaseUrl + "/api/app/tiktok/sign_data";
        using var result = await cl.GetAsync(url);
        HelperLog.LogWithConsole($"TikTokHerokuAPIService->GetTikTokSignData {url} response status: {result.StatusCode}");
        string resultJson = await result.Content.ReadAsStringAsync();
        // An empty body throws even when the status was a success.
        if (string.IsNullOrEmpty(resultJson))
        {
            throw new JsonException("GetTikTokSignData got invalid json string");
        }
        if (result.IsSuccessStatusCode)
        {
            HelperLog.LogDebugWithConsole($"json sign data received, length: {resultJson.Length}");
            var data = JsonConvert.DeserializeObject<NetSignData>(resultJson);
            return new SignData()
            {
                signKey = data!.sign_key,
                signServer = data!.sign_server
            };
        }
        else
        {
            throw new System.Exception($"GetTikTokSignData got wrong request status {result.StatusCode}, content {resultJson}");
        }
    }

    public async Task<bool> IsCustomSignTaskEnabled(string guid)
    {
        using var cl = HerokuHelper.GetHttpClientWithAuth(guid);
        string url = HerokuHelper.BaseUrl + "/api/app/tiktok/custom_sign_task_status";
        using var result = await cl.GetAsync(url);
        HelperLog.LogWithConsole($"TikTokHerokuAPIService->IsCustomSignTaskEnabled {url} response status: {result.StatusCode}");

        // Any success status counts as enabled. The body is never read, and transport errors
        // propagate as exceptions.
        return result.IsSuccessStatusCode;
    }
}
