/*
 * Two-valued sign-in state: logged in or logged out.
 */
namespace Yelper.Phone
{
    public enum LoginStatus
    {
        LoggedIn,
        LoggedOut
    }
}
