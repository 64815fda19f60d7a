/*
 * Lists the outcomes a request for an Apollo operation can get, from busy to accepted.
 */
namespace GARVARO.Ble;

public enum ApolloOperationRequestResult
{
    Busy = 1,
    NotReady = 2,
    RequestArgumentsInvalid = 3,
    NotConnected = 4,
    WrongPrinter = 5,
    Accepted = 6
}
