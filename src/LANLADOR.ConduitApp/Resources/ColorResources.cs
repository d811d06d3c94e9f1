/*
 * Supplies the app's theme colors, choosing between a dark and a light palette each time a color
 * is read. Every public property checks App.AppSettings.DarkMode on each get and returns the
 * matching private field, so changing that setting affects later reads only. Controls that already
 * hold a color keep it until their code reads the property again. App.AppSettings must be set
 * before any color is read, or the getter throws.
 */
using ConduitApp;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.Resources
{
    public static class ColorResources
    {
        /// <summary>
        /// The blue, its text color, Gray, Green, Red and the organization selection color hold
        /// identical values in both palettes, so the choice between them has no visible effect.
        /// </summary>
        public static Color LANLADORBlueColor { get { return App.AppSettings.DarkMode ? DarkModeLANLADORBlueColor : LightModeLANLADORBlueColor; } }
        public static Color LANLADORBlueTextColor { get { return App.AppSettings.DarkMode ? DarkModeLANLADORBlueTextColor : LightModeLANLADORBlueTextColor; } }
        /// <summary>
        /// Gives 75,75,75 in dark mode and 180,180,180 in light mode, the same values
        /// ListViewSelectedColor returns in each mode.
        /// </summary>
        public static Color BaseColor { get { return App.AppSettings.DarkMode ? DarkModeBaseColor : LightModeBaseColor; } }
        /// <summary>
        /// "Darker" and "Darkest" mean more contrast with the background, not a lower RGB value. In
        /// dark mode DarkerColor is 195 and DarkestColor is 220, while in light mode they are 60
        /// and 35.
        /// </summary>
        public static Color DarkerColor { get { return App.AppSettings.DarkMode ? DarkModeDarkerColor : LightModeDarkerColor; } }
        public static Color DarkestColor { get { return App.AppSettings.DarkMode ? DarkModeDarkestColor : LightModeDarkestColor; } }
        public static Color Gray { get { return App.AppSettings.DarkMode ? DarkModeGray : LightModeGray; } }
        public static Color Green { get { return App.AppSettings.DarkMode ? DarkModeGreen : LightModeGreen; } }
        public static Color HighlightColor { get { return App.AppSettings.DarkMode ? DarkModeHighlightColor : LightModeHighlightColor; } }
        /// <summary>
        /// Lighter and Lightest move toward the background in each mode: 45 and 15 in dark mode,
        /// 210 and 238 in light mode.
        /// </summary>
        public static Color LighterColor { get { return App.AppSettings.DarkMode ? DarkModeLighterColor : LightModeLighterColor; } }
        public static Color LightestColor { get { return App.AppSettings.DarkMode ? DarkModeLightestColor : LightModeLightestColor; } }
        public static Color ListViewSelectedColor { get { return App.AppSettings.DarkMode ? DarkModeListViewSelectedColor : LightModeListViewSelectedColor; } }
        public static Color OrganizationListViewSelectedColor { get { return App.AppSettings.DarkMode ? DarkModeOrganizationListViewSelectedColor : LightModeOrganizationListViewSelectedColor; } }
        /// <summary>
        /// Each background property has a matching text property, and the two are swapped between
        /// modes. Primary is black with white text in dark mode and white with black text in light
        /// mode, so use them as a pair to keep text readable.
        /// </summary>
        public static Color PrimaryColor { get { return App.AppSettings.DarkMode ? DarkModePrimaryColor : LightModePrimaryColor; } }
        public static Color PrimaryTextColor { get { return App.AppSettings.DarkMode ? DarkModePrimaryTextColor : LightModePrimaryTextColor; } }
        public static Color QuintaryColor { get { return App.AppSettings.DarkMode ? DarkModeQuintaryColor : LightModeQuintaryColor; } }
        public static Color QuintaryTextColor { get { return App.AppSettings.DarkMode ? DarkModeQuintaryTextColor : LightModeQuintaryTextColor; } }
        public static Color Red { get { return App.AppSettings.DarkMode ? DarkModeRed : LightModeRed; } }
        /// <summary>
        /// SecondaryColor equals LightestColor in both modes (15 in dark, 238 in light), so
        /// changing one without the other breaks that match.
        /// </summary>
        public static Color SecondaryColor { get { return App.AppSettings.DarkMode ? DarkModeSecondaryColor : LightModeSecondaryColor; } }
        public static Color SecondaryTextColor { get { return App.AppSettings.DarkMode ? DarkModeSecondaryTextColor : LightModeSecondaryTextColor; } }
        public static Color TertiaryColor { get { return App.AppSettings.DarkMode ? DarkModeTertiaryColor : LightModeTertiaryColor; } }
        public static Color TertiaryTextColor { get { return App.AppSettings.DarkMode ? DarkModeTertiaryTextColor : LightModeTertiaryTextColor; } }

        #region Dark Mode Colors
        /// <summary>
        /// The getters read these fields only when called, so declaring them after the properties
        /// is fine; static readonly fields are set before the class is first used.
        /// </summary>
        private static readonly Color DarkModeLANLADORBlueColor = Color.FromRgb(  0, 66, 130);
        private static readonly Color DarkModeLANLADORBlueTextColor = Color.FromRgb(255, 255, 255);
        private static readonly Color DarkModeBaseColor = Color.FromRgb(75, 75, 75);
        /// <summary>
        /// These values sit near white so they contrast with the near-black backgrounds
        /// (PrimaryColor 0, SecondaryColor 15).
        /// </summary>
        private static readonly Color DarkModeDarkerColor = Color.FromRgb(195, 195, 195);
        private static readonly Color DarkModeDarkestColor = Color.FromRgb(220, 220, 220);
        private static readonly Color DarkModeGray = Color.FromRgb(100,100,100);
        private static readonly Color DarkModeGreen = Color.FromRgb(  0, 153, 0);
        private static readonly Color DarkModeHighlightColor = Color.FromRgb(180, 180, 180);
        private static readonly Color DarkModeLighterColor = Color.FromRgb(45, 45, 45);
        private static readonly Color DarkModeLightestColor = Color.FromRgb(15, 15, 15);
        /// <summary>
        /// Matches DarkModeBaseColor, so a selected row takes the base color.
        /// </summary>
        private static readonly Color DarkModeListViewSelectedColor = Color.FromRgb(75, 75, 75);
        private static readonly Color DarkModeOrganizationListViewSelectedColor = Color.FromRgb(  0,  66, 130);
        private static readonly Color DarkModePrimaryColor = Color.FromRgb(0,0,0);
        private static readonly Color DarkModePrimaryTextColor = Color.FromRgb(255, 255, 255);
        private static readonly Color DarkModeQuintaryColor = Color.FromRgb(0, 0, 0);
        private static readonly Color DarkModeQuintaryTextColor = Color.FromRgb(255, 255, 255);
        private static readonly Color DarkModeRed = Color.FromRgb(180,   0,   0);
        private static readonly Color DarkModeSecondaryColor = Color.FromRgb(15, 15, 15);
        private static readonly Color DarkModeSecondaryTextColor = Color.FromRgb(255, 255, 255);
        private static readonly Color DarkModeTertiaryColor = Color.FromRgb(0, 0, 0);
        private static readonly Color DarkModeTertiaryTextColor = Color.FromRgb(255, 255, 255);
        #endregion
        #region Light Mode Colors
        /// <summary>
        /// The blue and its white text color equal the dark-mode values, so branded elements look
        /// the same in both modes.
        /// </summary>
        private static readonly Color LightModeLANLADORBlueColor = Color.FromRgb(  0, 66, 130);
        private static readonly Color LightModeLANLADORBlueTextColor = Color.FromRgb(255, 255, 255);
        /// <summary>
        /// Matches LightModeListViewSelectedColor (180), so a selected row uses the base color in
        /// this mode too.
        /// </summary>
        private static readonly Color LightModeBaseColor = Color.FromRgb(180, 180, 180);
        private static readonly Color LightModeDarkerColor = Color.FromRgb(60, 60, 60);
        private static readonly Color LightModeDarkestColor = Color.FromRgb(35, 35, 35);
        private static readonly Color LightModeGray = Color.FromRgb(100, 100, 100);
        private static readonly Color LightModeGreen = Color.FromRgb(  0, 153, 0);
        /// <summary>
        /// Highlight is 72 here against 180 in dark mode, so it always contrasts with that mode's
        /// background.
        /// </summary>
        private static readonly Color LightModeHighlightColor = Color.FromRgb(72, 72, 72);
        private static readonly Color LightModeLighterColor = Color.FromRgb(210, 210, 210);
        private static readonly Color LightModeLightestColor = Color.FromRgb(238, 238, 238);
        private static readonly Color LightModeListViewSelectedColor = Color.FromRgb(180, 180, 180);
        private static readonly Color LightModeOrganizationListViewSelectedColor = Color.FromRgb(0, 66, 130);
        private static readonly Color LightModePrimaryColor = Color.FromRgb(255,255,255);
        private static readonly Color LightModePrimaryTextColor = Color.FromRgb(0,0,0);
        private static readonly Color LightModeQuintaryColor = Color.FromRgb(255, 255, 255);
        private static readonly Color LightModeQuintaryTextColor = Color.FromRgb(0, 0, 0);
        private static readonly Color LightModeRed = Color.FromRgb(180,   0,   0);
        /// <summary>
        /// Equals LightModeLightestColor (238), as the dark-mode pair both equal 15.
        /// </summary>
        private static readonly Color LightModeSecondaryColor = Color.FromRgb(238, 238, 238);
        private static readonly Color LightModeSecondaryTextColor = Color.FromRgb(0, 0, 0);
        private static readonly Color LightModeTertiaryColor = Color.FromRgb(255, 255, 255);
        private static readonly Color LightModeTertiaryTextColor = Color.FromRgb(0, 0, 0);

        #endregion
    }
}
