/*
 * An Apollo operation for downloading a file from the printer. It holds the property-get request
 * bytes, the local file name and a progress callback that takes an int. The one-argument
 * constructor leaves all three null.
 */
namespace GARVARO.Ble;

public class DownloadPiclRequestOperation : ApolloOperation
{
    public byte[] PropertyGetRequest { get; set; }
    public string LocalFilename;
    public Action<int> ProgressAction;

    public DownloadPiclRequestOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {
    }

    public DownloadPiclRequestOperation(ApolloOperationRequestResult requestResult, byte[] propertyGetRequest, string localFilename, Action<int> progressAction) : base(requestResult)
    {
        PropertyGetRequest = propertyGetRequest;
        LocalFilename = localFilename;
        ProgressAction = progressAction;
    }
}
