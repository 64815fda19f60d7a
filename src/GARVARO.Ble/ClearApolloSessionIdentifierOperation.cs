/*
 * An Apollo operation that carries nothing beyond the request result given to its base.
 */
namespace GARVARO.Ble
{
    public class ClearApolloSessionIdentifierOperation : ApolloOperation
    {
        public ClearApolloSessionIdentifierOperation(ApolloOperationRequestResult requestResult) : base(requestResult)
        {

        }
    }
}
