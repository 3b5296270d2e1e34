/*
 * Loads the app's custom fonts and palette colors once and applies named text styles to TextViews.
 * GetInstance keeps one shared instance built from the application context, so the cached helper
 * does not hold on to an Activity. The constructor reads every typeface from the app's assets and
 * resolves every color resource up front. ThemeTextView then maps each TextStyle to a fixed mix of
 * typeface, size, color and caps taken from those fields. GetTypeface exposes the same loaded
 * typefaces to callers that style views themselves.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Widget;

using TALDANIA.Droid.Theme;
using TALDANIA;

namespace TALDANIA.Droid
{
    public class TALDANIAThemeHelper
    {
        /// <summary>
        /// These are the named styles understood by ThemeTextView, and each member has its own case
        /// there. A member added without a case would leave views given that style unchanged.
        /// </summary>
        public enum TextStyle
        {
            LargeHeadline, MediumHeadline, WhiteMediumHeadline, WhiteLargeHeadline, WhiteHugeHeadline, SmallHeadline,
            SmallGreyHeadline, ImageCaption, ImageCaptionWhite, ImageCaptionProvider, ImageCaptionProviderWhite,
            Subtitle, Incidental, BodyCopy, BodyCopySmall, TextLink, TealTitle, UpdatedTitle, DiscoverTitle,
            LightGrayIncidental, TealIncidental, LightTealText, SubtitleWhite, ToolbarText, WhiteTextLink,
            CurrentTime, RemainingTime
        }

        /// <summary>
        /// Created lazily by GetInstance and then kept for the life of the process.
        /// </summary>
        private static TALDANIAThemeHelper instance;
        private Context context;
        private Typeface MoreProCondensedBlack, MontserratMedium, MontserratSemiBold, PTSerifWebBold,
            PTSerifWebBoldItalic, PTSerifWebItalic, PTSerifWebRegular;

        private Color DarkGrey, InteractiveOrange, NonInteractiveTeal, DesaturatedTeal, LightTealText,
        AppBlack, Grey4, Grey3, Grey2, Grey1, AppWhite, FadedGray;

        /// <summary>
        /// Only the first call builds the instance, so any context passed after that is ignored.
        /// </summary>
        public static TALDANIAThemeHelper GetInstance(Context context)
        {
            if (instance == null)
            {
                instance = new TALDANIAThemeHelper(context.ApplicationContext);
            }
            return instance;
        }

        /// <summary>
        /// The constructor is public and uses the context exactly as given. A direct call creates a
        /// separate instance and loads all seven typefaces again.
        /// </summary>
        public TALDANIAThemeHelper(Context context)
        {
            this.context = context;

            // Asset paths are relative to the app's assets folder. All seven typefaces are loaded
            // here, before any view is styled.
            MontserratMedium = Typeface.CreateFromAsset(context.Assets, "Fonts/Montserrat-Medium.ttf");
            MontserratSemiBold = Typeface.CreateFromAsset(context.Assets, "Fonts/Montserrat-SemiBold.ttf");
            PTSerifWebBold = Typeface.CreateFromAsset(context.Assets, "Fonts/PT_Serif-Web-Bold.ttf");
            PTSerifWebBoldItalic = Typeface.CreateFromAsset(context.Assets, "Fonts/PT_Serif-Web-BoldItalic.ttf");
            PTSerifWebItalic = Typeface.CreateFromAsset(context.Assets, "Fonts/PT_Serif-Web-Italic.ttf");
            PTSerifWebRegular = Typeface.CreateFromAsset(context.Assets, "Fonts/PT_Serif-Web-Regular.ttf");
            MoreProCondensedBlack = Typeface.CreateFromAsset(context.Assets, "Fonts/MorePro-CondBlack.otf");

            // ContextCompat.GetColor returns a packed ARGB int, which the Color constructor wraps.
            // The values are read once here, so ThemeTextView reuses them without looking up
            // resources again.
            InteractiveOrange = new Color(ContextCompat.GetColor(context, Resource.Color.InteractiveOrange));
            NonInteractiveTeal = new Color(ContextCompat.GetColor(context, Resource.Color.NonInteractiveTeal));
            DesaturatedTeal = new Color(ContextCompat.GetColor(context, Resource.Color.DesaturatedTeal));
            LightTealText = new Color(ContextCompat.GetColor(context, Resource.Color.LightTealText));
            AppBlack = new Color(ContextCompat.GetColor(context, Resource.Color.AppBlack));
            DarkGrey = new Color(ContextCompat.GetColor(context, Resource.Color.DarkGrey));
            Grey4 = new Color(ContextCompat.GetColor(context, Resource.Color.Grey4));
            Grey3 = new Color(ContextCompat.GetColor(context, Resource.Color.Grey3));
            Grey2 = new Color(ContextCompat.GetColor(context, Resource.Color.Grey2));
            Grey1 = new Color(ContextCompat.GetColor(context, Resource.Color.Grey1));
            AppWhite = new Color(ContextCompat.GetColor(context, Resource.Color.AppWhite));
            FadedGray = new Color(ContextCompat.GetColor(context, Resource.Color.FadedGray));
        }

        /// <summary>
        /// Maps a ThemeTypefaces value to the matching loaded typeface. Any value without its own
        /// case falls back to PTSerifWebRegular.
        /// </summary>
        public Typeface GetTypeface(ThemeTypefaces requested)
        {

            switch (requested)
            {
                case ThemeTypefaces.MoreProCondensedBlack:
                    return MoreProCondensedBlack;
                case ThemeTypefaces.MontserratMedium:
                    return MontserratMedium;
                case ThemeTypefaces.MontserratSemiBold:
                    return MontserratSemiBold;
                case ThemeTypefaces.PTSerifWebBold:
                    return PTSerifWebBold;
                case ThemeTypefaces.PTSerifWebBoldItalic:
                    return PTSerifWebBoldItalic;
                case ThemeTypefaces.PTSerifWebItalic:
                    return PTSerifWebItalic;
                case ThemeTypefaces.PTSerifWebRegular:
                    return PTSerifWebRegular;
                default:
                    return PTSerifWebRegular;
            }
        }

        /// <summary>
        /// Sets the typeface, the size in scaled pixels (the unit used by the TextSize setter) and
        /// the color for the chosen style. Only SetAllCaps(true) is ever called, so a view that
        /// earlier got an all-caps style keeps caps when restyled with a style that does not set
        /// it.
        /// </summary>
        public void ThemeTextView(TextView view, TextStyle style)
        {
            // A null view is skipped without any change.
            if (view == null)
            {
                return;
            }

            switch (style)
            {
                // The DarkGrey headline sizes step down from 28 to 24 to 19, all in the condensed
                // black face.
                case TextStyle.LargeHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 28f;
                    view.SetTextColor(DarkGrey);
                    break;
                case TextStyle.MediumHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 24f;
                    view.SetTextColor(DarkGrey);
                    break;
                case TextStyle.SmallHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 19f;
                    view.SetTextColor(DarkGrey);
                    break;
                // Uses the same face and size as SmallHeadline; only the color differs, Grey4.
                case TextStyle.SmallGreyHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 19f;
                    view.SetTextColor(Grey4);
                    break;
                // Captions use the serif italic at 14, and the white variant changes only the
                // color.
                case TextStyle.ImageCaption:
                    view.SetTextColor(Grey4);
                    view.TextSize = 14f;
                    view.Typeface = PTSerifWebItalic;
                    break;
                case TextStyle.ImageCaptionWhite:
                    view.SetTextColor(AppWhite);
                    view.TextSize = 14f;
                    view.Typeface = PTSerifWebItalic;
                    break;
                // Provider captions set only the color and a size of 10, so the view keeps
                // whatever typeface it already had.
                case TextStyle.ImageCaptionProvider:
                    view.SetTextColor(Grey4);
                    view.TextSize = 10f;
                    break;
                case TextStyle.ImageCaptionProviderWhite:
                    view.SetTextColor(AppWhite);
                    view.TextSize = 10f;
                    break;
                // Subtitle is 14 in DarkGrey, while SubtitleWhite is smaller at 12 in AppWhite.
                case TextStyle.Subtitle:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(DarkGrey);
                    view.SetAllCaps(true);
                    break;
                case TALDANIAThemeHelper.TextStyle.SubtitleWhite:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 12f;
                    view.SetTextColor(AppWhite);
                    view.SetAllCaps(true);
                    break;
                // The incidental styles share MontserratMedium at 10 with caps.
                // LightGrayIncidental and Incidental produce the same result, both in Grey4, while
                // TealIncidental uses NonInteractiveTeal.
                case TextStyle.LightGrayIncidental:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 10f;
                    view.SetTextColor(Grey4);
                    view.SetAllCaps(true);
                    break;
                case TextStyle.TealIncidental:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 10f;
                    view.SetTextColor(NonInteractiveTeal);
                    view.SetAllCaps(true);
                    break;
                // Body text uses the regular serif in AppBlack at 16, or at 12 for BodyCopySmall.
                case TextStyle.BodyCopy:
                    view.Typeface = PTSerifWebRegular;
                    view.TextSize = 16f;
                    view.SetTextColor(AppBlack);
                    break;
                case TextStyle.BodyCopySmall:
                    view.Typeface = PTSerifWebRegular;
                    view.TextSize = 12f;
                    view.SetTextColor(AppBlack);
                    break;
                // Link styles are Montserrat at 14 with caps. TextLink is the only style that uses
                // InteractiveOrange.
                case TextStyle.TextLink:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(InteractiveOrange);
                    view.SetAllCaps(true);
                    break;
                case TextStyle.WhiteTextLink:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(AppWhite);
                    view.SetAllCaps(true);
                    break;
                // TealTitle is the only condensed black style in NonInteractiveTeal.
                case TextStyle.TealTitle:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 20f;
                    view.SetTextColor(NonInteractiveTeal);
                    break;
                // Matches the incidental styles in face, color and caps, but at size 12.
                case TextStyle.UpdatedTitle:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 12f;
                    view.SetTextColor(Grey4);
                    view.SetAllCaps(true);
                    break;
                case TextStyle.DiscoverTitle:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(NonInteractiveTeal);
                    view.SetAllCaps(true);
                    break;
                case TextStyle.Incidental:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 10f;
                    view.SetTextColor(Grey4);
                    view.SetAllCaps(true);
                    break;
                // Uses the same face and size as BodyCopy, with the LightTealText color.
                case TextStyle.LightTealText:
                    view.Typeface = PTSerifWebRegular;
                    view.TextSize = 16f;
                    view.SetTextColor(LightTealText);
                    break;
                // The white headlines come in 26, 30 and 56, all in the condensed black face.
                case TextStyle.WhiteMediumHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 26f;
                    view.SetTextColor(AppWhite);
                    break;
                case TextStyle.WhiteLargeHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 30f;
                    view.SetTextColor(AppWhite);
                    break;
                case TextStyle.WhiteHugeHeadline:
                    view.Typeface = MoreProCondensedBlack;
                    view.TextSize = 56f;
                    view.SetTextColor(AppWhite);
                    break;
                // At 20, ToolbarText is the largest of the Montserrat styles.
                case TextStyle.ToolbarText:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 20f;
                    view.SetTextColor(DarkGrey);
                    view.SetAllCaps(true);
                    break;
                // The two time labels share face, size and caps and differ only in color: DarkGrey
                // for the current time and FadedGray for the remaining time.
                case TextStyle.CurrentTime:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(DarkGrey);
                    view.SetAllCaps(true);
                    break;
                case TextStyle.RemainingTime:
                    view.Typeface = MontserratMedium;
                    view.TextSize = 14f;
                    view.SetTextColor(FadedGray);
                    view.SetAllCaps(true);
                    break;
            }
        }
    }
}
