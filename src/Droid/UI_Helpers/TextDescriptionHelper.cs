/*
 * Reports whether a text is long enough, 300 characters or more, to need an expand toggle.
 */
namespace TALDANIA.Droid.UI_Helpers
{
    public static class TextDescriptionHelper
    {
        public static bool NeedsToggle(this string text)
        {
            // 299 characters gives false and 300 gives true; a null string throws on Length.
            if (text.Length < 300 )
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
