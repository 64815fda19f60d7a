/*
 * Fetches the printer upgrade list from an app store service and downloads update files from it.
 * GetPrinterInfosFromAppStoreAsync builds its request through CreateHttpRequestMessage, sends it
 * on a static HttpClient and reads the XML body with DataContractSerializer. The base address
 * comes from Preferences under AppStoreUrlKey, falling back to AppStoreUrl. GetFile hands the same
 * client to FileServiceApiClient. A failed status or any exception during sending or reading
 * yields null rather than an error.
 */
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using AppStoreServiceDtos;
using CloudFileProvider.ServiceProxy;
using PrintEngine.Logging;

namespace CheetahPrintUtility.AppStore;
public class AppStoreManager
{
    public const string AuthorizationKey = "YOUR_APPSTORE_AUTHORIZATION_KEY";
    public const string AppStoreUrl = "https://appstore.example/";

    /// <summary>
    /// The Preferences key of the app store's address, AppStoreUrl unless set.
    /// </summary>
    public const string AppStoreUrlKey = "AppStoreUrl";

    /// <summary>
    /// Static, so every instance shares one client; whichever public method runs first creates it.
    /// </summary>
    private static HttpClient _httpClient;

    public static List<string> ExcludedApps = new List<string>();

    public AppStoreManager()
    {
    }

    public async Task<IEnumerable<PrinterUpgradeInfoDto>> GetPrinterInfosFromAppStoreAsync()
    {
        // Left null on a non-success status or a caught exception, so callers must check for null,
        // not for an empty sequence.
        IEnumerable<PrinterUpgradeInfoDto> printerInfos = null;
        if (_httpClient == null)
        {
            _httpClient = new HttpClient();
        }

        string relativeUri = "printerinfo?id=YOUR_PRINTER_INFO_ID";
        // Built outside the try, so an exception while building the request reaches the caller
        // instead of being logged.
        HttpRequestMessage printerInfoRequest = CreateHttpRequestMessage(relativeUri, HttpMethod.Get);
        try
        {
            using HttpResponseMessage responseMessage = await _httpClient.SendAsync(printerInfoRequest);
            if (responseMessage.IsSuccessStatusCode)
            {
                using (Stream stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    // The serializer's root type must match the collection root the service
                    // returns, or ReadObject throws and the method returns null.
                    DataContractSerializer deserializer = new DataContractSerializer(typeof(IEnumerable<PrinterUpgradeInfoDto>));
                    printerInfos = (IEnumerable<PrinterUpgradeInfoDto>)deserializer.ReadObject(stream);
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed.
            ProxyLogger.Instance.Error(typeof(PrinterUpgradeInfoDto), ex, "An exception occurred while getting Printer Info from App Store: " + ex.Message);
        }

        return printerInfos;
    }

    public async Task<Stream> GetFile(string location)
    {
        // Reuses the shared client, creating it when GetPrinterInfosFromAppStoreAsync has not run yet.
        _httpClient ??= new HttpClient();
        // A new wrapper is made per call, but all of them share the one static client.
        FileServiceApiClient fileServiceApiClient = new FileServiceApiClient(_httpClient);
        return await fileServiceApiClient.GetPrinterFile(location, null).ConfigureAwait(continueOnCapturedContext: false);
    }

    private HttpRequestMessage CreateHttpRequestMessage(string relativeUri, HttpMethod method)
    {
        // Plain concatenation: a stored base ending in "/" plus "printerinfo?id=..." gives a
        // proper path, while one without the slash runs the two segments together.
        string requestUri = Preferences.Default.Get(AppStoreUrlKey, AppStoreUrl) + relativeUri;
        HttpRequestMessage httpRequestMessage = new HttpRequestMessage(method, requestUri);
        httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("bearer", AuthorizationKey);
        // Asks for XML, which is the format DataContractSerializer reads.
        httpRequestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        // Sends the current culture name, such as "en-US"; under the invariant culture the name is
        // an empty string.
        httpRequestMessage.Headers.Add("Language", System.Globalization.CultureInfo.CurrentCulture.Name);
        return httpRequestMessage;
    }
}
