using System.Net.Http.Headers;

namespace CloudFileProvider.ServiceProxy;

/// <summary>
/// Downloads files from the file service.
/// </summary>
public class FileServiceApiClient
{
    private readonly HttpClient _httpClient;

    public FileServiceApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// The file at the location, with the bearer token when there is one.
    /// </summary>
    public async Task<Stream> GetPrinterFile(string location, string token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, location);
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", token);
        }
        var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
    }
}
