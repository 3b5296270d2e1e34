/*
 * Names the two theme variants, dark and light, a tag can take.
 */
namespace TALDANIA.Droid.Adapters
{
    public enum TagThemeType
    {
        DARK,
        LIGHT,
    }
}
