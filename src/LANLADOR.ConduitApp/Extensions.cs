/*
 * Extension helpers for navigation and text. ToNavString turns a drawer menu choice into the
 * PageKey route that choice leads to, and Translate looks up a Translations string from code
 * through the TranslateExtension markup extension.
 */
using LANLADOR.AppKit.Core;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.Enums;
using Microsoft.AppCenter.Analytics;
using LANLADOR.ConduitApp.Pages.Bases;
using Newtonsoft.Json;


namespace LANLADOR.ConduitApp
{
    public static class Extensions
    {
        public static string ToNavString(this DrawMenuEnum value)
        {
            // Any menu value without its own arm maps to the empty string, so the caller gets no
            // route for it and must treat "" as no destination.
            return value switch
            {
                DrawMenuEnum.Home => PageKey.HomePageUrl,
                DrawMenuEnum.DeleteAccount =>PageKey.DeleteAccountPage,
                DrawMenuEnum.LocalFilesUrl => PageKey.LocalFilesUrl,
                DrawMenuEnum.Signin => PageKey.LoginPageUrl,
                DrawMenuEnum.About => PageKey.AboutPage,
                DrawMenuEnum.Help => PageKey.HelpPageUrl,
                DrawMenuEnum.Settings => PageKey.SettingsPageUrl,
                DrawMenuEnum.ChangeOrganization => PageKey.OrganizationPageUrl,
                _ => "",
            };
        }

        /// <summary>
        /// The Translations string named by this key, through the same lookup as
        /// TranslateExtension: a key with no translation gives the key itself.
        /// </summary>
        public static string Translate(this string key)
        {
            return (string)new MarkupExtensions.TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
