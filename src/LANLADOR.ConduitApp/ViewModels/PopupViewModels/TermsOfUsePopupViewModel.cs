/*
 * Backs the terms-of-use popup. Agree and Decline record the choice in
 * AppSettings.TermsOfUseAccepted and then close the popup. The three document links show the
 * cookies policy, the privacy policy or the terms of use, and they also close the popup without
 * recording any choice.
 */
using LANLADOR.AppKit.Core;
using LANLADOR.ConduitApp.ViewModels.Base;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    public class TermsOfUsePopupViewModel : BasePopupViewModel
    {
        public TermsOfUsePopupViewModel()
        {
            Logger.PageOpened("Terms of Use Popup OPened");
            CookiesPolicyTapped = new Command(OnCookiesPolicyTapped);
            PrivacyPolicyTapped = new Command(OnPrivacyPolicyTapped);
            TermsOfUseTapped = new Command(OnTermsOfUseTapped);
            DeclineTapped = new Command(OnDeclineTapped);
            AgreeTapped = new Command(OnAgreeTapped);
        }

        public Command AgreeTapped { get; set; }

        public Command CookiesPolicyTapped { get; set; }

        public Command DeclineTapped { get; set; }

        public Command PrivacyPolicyTapped { get; set; }

        public Command TermsOfUseTapped { get; set; }

        /// <summary>
        /// Accepting is the only path that sets the setting to true. Each handler in this class
        /// closes the popup, so the user leaves it after any single tap.
        /// </summary>
        private void OnAgreeTapped(object obj)
        {
            Logger.UserInteraction("User tapped the \"Agree\" button on the Terms of use popup");
            AppSettings.TermsOfUseAccepted = true;
            Pop();
        }

        private async void OnCookiesPolicyTapped(object obj)
        {
            Logger.UserInteraction("User tapped the \"Cookies Policy\" text on the Terms of use popup");
            // The PDF display is awaited, so the popup closes only after that call completes. The
            // privacy handler below opens its link and closes straight away instead.
            await NavigationService.DisplayRemotePDF(DefaultValues.CookiesPolicyUrl, "CookiesPolicy.pdf");
            Pop();
        }

        private void OnDeclineTapped(object obj)
        {
            Logger.UserInteraction("User tapped the \"Decline\" Button on the Terms of use popup");
            // Decline writes false explicitly, so an earlier acceptance is revoked rather than
            // left as it was.
            AppSettings.TermsOfUseAccepted = false;
            Pop();
        }

        private void OnPrivacyPolicyTapped(object obj)
        {
            Logger.UserInteraction("User tapped the \"Privacy Policy\" text on the Terms of use popup");
            NavigationService.DisplayLinkExternally(DefaultValues.PrivacyPolicyUrl);
            Pop();
        }

        private async void OnTermsOfUseTapped(object obj)
        {
            Logger.UserInteraction("User tapped the \"Terms Of Use\" text on the Terms of use popup");
            await NavigationService.DisplayRemotePDF(DefaultValues.TermsOfUseUrl, "TermsOfUse.pdf");
            Pop();
        }
    }
}
