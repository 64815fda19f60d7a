/*
 * Who owns the printer session: this client, someone else, or unknown.
 */
namespace GARVARO.Ble;

public enum Ownership
{
    DontKnow = 1,
    OwnedByMe = 2,
    OwnedBySomeoneElse = 3
}
