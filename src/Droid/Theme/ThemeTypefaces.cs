/*
 * Lists seven typefaces in three families: one condensed, two Montserrat, four PT Serif.
 */
namespace TALDANIA.Droid.Theme
{
    public enum ThemeTypefaces
    {
        MoreProCondensedBlack,

        MontserratMedium,
        MontserratSemiBold,

        PTSerifWebBold,
        PTSerifWebBoldItalic,
        PTSerifWebItalic,
        PTSerifWebRegular
    }
}
