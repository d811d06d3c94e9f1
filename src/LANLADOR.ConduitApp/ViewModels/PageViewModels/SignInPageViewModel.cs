/*
 * Runs the sign-in screen. It holds the entered email and password and recomputes whether both are
 * valid whenever either changes. On sign-in it checks the input and network access, signs in
 * through the account service and fetches the user's organizations. With more than one
 * organization it opens the organization page; with exactly one it selects that organization, pops
 * to root and shows a folder message. The other commands only navigate, and the last email used is
 * saved to settings and restored by the constructor.
 */
using System;
using LANLADOR.AppKit.Core.Resources;
using System.Runtime.CompilerServices;
using LANLADOR.ConduitApp.Behaviors.EntryValidators;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Pages.Bases;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.AppKit.Core;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    public class SignInPageViewModel : BasePageViewModel
    {
        #region images

        public string circularAccountHeadIcon;
        public string circularLockIcon;
        public string signInPageImage;

        #endregion images

        #region Constructors

        private bool validEmailEntered;
        public string password = string.Empty;
        public string username = string.Empty;

        /// <summary>
        /// The restored email is written to the field, not through Username, so it is not trimmed,
        /// not validated and raises no change notice; ValidEmailEntered stays false until Username
        /// or Password is next set.
        /// </summary>
        public SignInPageViewModel()
        {
            Logger.PageOpened("Sign in Page opened");
            signInPageImage = Base64Images.SplashScreen;
            circularLockIcon = Base64Images.CircularLockIcon;
            circularAccountHeadIcon = Base64Images.CircularAccountHeadIcon;

            SignInCommand = new Command(SignIn);

            ForgotPasswordCommand = new Command(async () =>
            {
                await NavigationService.NavigateTo(PageKey.ForgotPasswordPage);
            });

            SignUpCommand = new Command(async () =>
            {
                await NavigationService.NavigateTo(PageKey.SignUpPage);
            });

            DeleteAccountCommand = new Command(async () =>
            {
                await NavigationService.NavigateTo(PageKey.DeleteAccountPage);
            });

            // Restore the user if it exists
            username = AppSettings.Get("LastEmailLoggedInWith", "");
        }

        #endregion Constructors

        #region Properties

        public string CircularAccountHeadIcon
        {
            get => circularAccountHeadIcon;
            set
            {
                circularAccountHeadIcon = value;
                OnPropertyChanged();
            }
        }

        public string CircularLockIcon
        {
            get => circularLockIcon;
            set
            {
                circularLockIcon = value;
                OnPropertyChanged();
            }
        }

        public Command DeleteAccountCommand { get; set; }
        public Command ForgotPasswordCommand { get; set; }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                // Validity is recomputed here as well as in Username, so typing in either entry
                // can enable or disable the flag, using whatever the username field currently
                // holds.
                ValidEmailEntered = AreEntriesValid();
                OnPropertyChanged();
            }
        }

        public Command SignInCommand { get; set; }

        public string SignInPageImage
        {
            get => signInPageImage;
            set
            {
                signInPageImage = value;
                OnPropertyChanged();
            }
        }

        public Command SignUpCommand { get; set; }

        public string Username
        {
            get => username;
            set
            {
                username = value.Trim(); // Remove leading/trailing spaces
                ValidEmailEntered = AreEntriesValid();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Despite its name, this flag is the result of AreEntriesValid, so it covers the password
        /// as well as the email.
        /// </summary>
        public bool ValidEmailEntered
        {
            get => validEmailEntered;
            set
            {
                validEmailEntered = value;
                OnPropertyChanged();
            }
        }

        public bool AreEntriesValid()
        {
            // The checks short-circuit left to right: an empty username skips the email and
            // password checks, and a malformed email skips the password check.
            return !string.IsNullOrEmpty(username) && EmailHelper.IsEmailValid(username) && PasswordChecker.IsPasswordValid(Password);
        }

        #endregion Properties

        #region Private Methods

        private async void SignIn()
        {
            Logger.UserInteraction($"user tapped the signin button with Username:{Username}");
            IsBusy = true;

            // These early returns come before the try/finally, so each one must clear IsBusy
            // itself or the busy state would stay on.
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
            {
                IsBusy = false;
                var message = string.IsNullOrEmpty(Username)
                    ? Translations.ViewModel_Login_UsernameRequired
                    : Translations.ViewModel_Login_PasswordRequired;
                ToastNotificationService.Notify(message);
                Logger.Information("Invalid Username or password entered");
                return;
            }

            // Only full internet access passes; any other NetworkAccess value, such as local-only
            // or constrained, shows the no-connectivity dialog.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                IsBusy = false;
                await DialogService.ShowMessage(Translations.AerosClient_CheckConnectivity_Message, Translations.AerosClient_NoConnectivity_Title);
                Logger.Information("No internet detected?");
                return;
            }

            try
            {
                // A rejected login returns inside the try, so the finally block clears IsBusy.
                if (!await AerosLinkAccountService.SignIn(Username, Password))
                {
                    await DialogService.ShowMessage(Translations.InvalidLogin, Translations.Text_Error);
                    Logger.Warning("Generic Login Failure");
                    return;
                }

                // Get the list of orgs
                var organizations = await AerosLinkAccountService.GetOrganizations(true);
                // A null or empty organization list throws into the catch below, which logs it,
                // shows the generic error box and re-enables the drawer.
                if (organizations == null || organizations.Count == 0)
                {
                    Logger.Error("No orgs for the user. This shouldnt occur as they should atleast have the personal folder.");
                    throw new Exception("No organizations for user!");
                }

                // The email is remembered only after sign-in succeeds and at least one
                // organization is returned.
                AppSettings.Set("LastEmailLoggedInWith", username);

                // If there are more than 1 then bring up the list so the user can pick which one they want
                if (organizations.Count > 1)
                {
                    // The organization page is left to choose among the organizations; this method
                    // does not select one in this case.
                    Logger.Information("Multiple organizations detected pushing the organization page.");
                    await NavigationService.NavigateTo(PageKey.OrganizationPageUrl);
                }
                else
                {
                    // Select the first organization because there is only one
                    Logger.Information("only one organization detected so defaulting to it.");
                    // Reaching this branch means the count is exactly one, since it is non-zero
                    // and not greater than one.
                    var org = organizations[0];
                    var selectSuccess = await AerosLinkAccountService.SelectOrganization(org.Id);
                    if (!selectSuccess)
                    {
                        // Signing out before throwing leaves the user unauthenticated when the
                        // catch shows the error.
                        await AerosLinkAccountService.SignOut(true);
                        Logger.Error($"Organization selection failed, org={org}");
                        throw new Exception("Organization selection failed for user");
                    }

                    await NavigationService.PopToRoot();
                    ToastNotificationService.Notify(string.Format(Translations.ViewModel_Switching_Toast_Message, org.Name));
                    var personalFolderMessage = org.Name.StartsWith("Personal Folder");
                    await DialogService.ShowMessage(personalFolderMessage
                            ? Translations.PersonalFolderSelectMessage
                            : Translations.SharedFolderSelectMessage,
                        Translations.ForYourInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Exception thrown during aeRosLink sign-in process", ex);
                await DialogService.ShowMessageBox(Translations.PageErrorMessage, global::ConduitApp.App.AppName);
                // The drawer is re-enabled here so the user can still navigate after a failed
                // sign-in.
                NavigationService.SetSlideOutDrawerEnabled(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Private Methods
    }
}
