/*
 * An Apollo operation carrying a list of property-get request byte arrays. The list stays null
 * when the operation is built from a request result alone.
 */
namespace GARVARO.Ble;

public class PrivatePiclRequestOperation : ApolloOperation
{
    public List<byte[]> PropertyGetRequests { get; set; }

    public PrivatePiclRequestOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
    {
    }

    public PrivatePiclRequestOperation(ApolloOperationRequestResult requestResult, List<byte[]> propertyGetRequests) : base(requestResult)
    {
        PropertyGetRequests = propertyGetRequests;
    }
}
