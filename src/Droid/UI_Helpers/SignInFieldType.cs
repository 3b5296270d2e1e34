/*
 * Lists the four sign-in fields: the two names, email or phone, and password.
 */
namespace TALDANIA.Droid.UI_Helpers
{
    public enum SignInFieldType
    {
        FirstName,
        LastName,
        EmailOrPhone,
        Password
    }
}
