/*
 * Collects the four sign-up fields for a new account, keeps a readiness flag in step with them,
 * and submits them when SignUpCommand runs. Each field setter stores its value and then recomputes
 * ValidEmailEntered through AreEntriesValid, so that flag reflects every field, not only the
 * email. SignUp first rejects empty fields and missing internet access. It then sends a
 * NewUserAccountInfo to AerosLinkAccountService.SignUpAerosDrive, and on success shows a toast and
 * navigates back, otherwise it shows an error dialog. IsBusy, from the base class, blocks a second
 * submission while one is still running.
 */
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.Behaviors.EntryValidators;
using LANLADOR.ConduitApp.Classes;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch
{
    public class SignUpPageViewModel : BasePageViewModel
    {
        string email = string.Empty;
        string password = string.Empty;
        string circularAccountHeadIcon;
        string circularLockIcon;
        string firstName;
        string lastName;
        string signUpPageImage;
        bool validEmailEntered;

        #region -- Public properties --

        public string CircularAccountHeadIcon { get => circularAccountHeadIcon; set { circularAccountHeadIcon = value; OnPropertyChanged(nameof(CircularAccountHeadIcon)); } }

        public string CircularLockIcon { get => circularLockIcon; set { circularLockIcon = value; OnPropertyChanged(nameof(CircularLockIcon)); } }

        public string Email { get => email; set { email = value.Trim(); ValidEmailEntered = AreEntriesValid(); OnPropertyChanged(nameof(Email)); } }

        public string FirstName { get => firstName; set { firstName = value; ValidEmailEntered = AreEntriesValid(); OnPropertyChanged(nameof(FirstName)); } }

        public string LastName { get => lastName; set { lastName = value; ValidEmailEntered = AreEntriesValid(); OnPropertyChanged(nameof(LastName)); } }

        public string Password { get => password; set { password = value; ValidEmailEntered = AreEntriesValid(); OnPropertyChanged(nameof(Password)); } }

        public Command SignUpCommand { get; set; }

        public string SignUpPageImage { get => signUpPageImage; set { signUpPageImage = value; OnPropertyChanged(nameof(SignUpPageImage)); } }

        /// <summary>
        /// Written by every field setter from AreEntriesValid, so it is true only when the email is
        /// non-empty and passes EmailHelper, both names are non-empty, and the password passes
        /// PasswordChecker.
        /// </summary>
        public bool ValidEmailEntered { get => validEmailEntered; set { validEmailEntered = value; OnPropertyChanged(nameof(ValidEmailEntered)); } }

        #endregion -- Public properties --

        public SignUpPageViewModel()
        {
            Logger.PageOpened("The Sign Up page was opened");
            // The images are written to the backing fields rather than the properties, so no
            // change notification is raised during construction.
            signUpPageImage = Base64Images.SplashScreen;
            circularLockIcon = Base64Images.CircularLockIcon;
            circularAccountHeadIcon = Base64Images.CircularAccountHeadIcon;
            SignUpCommand = new Command(SignUp);
        }

        #region -- Public Methods --

        public bool AreEntriesValid()
        {
            // The checks short-circuit left to right, so EmailHelper is only called with a
            // non-empty email.
            return !String.IsNullOrEmpty(email) && EmailHelper.IsEmailValid(email) && !String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) && PasswordChecker.IsPasswordValid(Password);
        }

        #endregion -- Public Methods --

        #region -- Private Helpers --

        private async void SignUp()
        {
            Logger.UserInteraction("the user tapped the signup button ");
            Logger.Information("User is trying to sign up with Email:" + Email, null, nameof(SignUp));
            Logger.Information("User is trying to sign up with First Name:" + FirstName, null, nameof(SignUp));
            Logger.Information("User is trying to sign up with LastName:" + LastName, null, nameof(SignUp));

            // A tap while an earlier attempt is still running returns at once, so only one sign-up
            // request is in flight at a time.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Only empty fields are rejected here. The warning names the first problem in this
                // order: missing email, invalid email, missing password, and otherwise the name
                // message. For example, a valid email and password with an empty last name shows
                // the name message.
                if (String.IsNullOrEmpty(Email) || String.IsNullOrEmpty(Password) || String.IsNullOrEmpty(FirstName) || String.IsNullOrEmpty(LastName))
                {
                    string warning;
                    if (String.IsNullOrEmpty(Email))
                        warning = Translations.ViewModel_Login_UsernameRequired;
                    else if (!EmailHelper.IsEmailValid(Email))
                        warning = Translations.InvalidEmail;
                    else if (String.IsNullOrEmpty(Password))
                        warning = Translations.ViewModel_Login_PasswordRequired;
                    else
                        warning = Translations.ProjectCreateEdit_ValidationName;

                    Logger.Information(warning, null, nameof(SignUp));
                    ToastNotificationService.Notify(warning);

                    IsBusy = false;
                    return;
                }

                // Without internet access the request is not attempted; a dialog explains why and
                // the busy flag is cleared.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await DialogService.ShowMessage(Translations.AerosClient_CheckConnectivity_Message, Translations.AerosClient_NoConnectivity_Title);
                    IsBusy = false;
                    return;
                }
                NewUserAccountInfo userInfo = new NewUserAccountInfo
                {
                    Email = Email,
                    Password = Password,
                    FirstName = FirstName,
                    LastName = LastName
                };
                Logger.Debug($"About to submit new account signup for: userInfo={userInfo}", null, null);

                var signupResult = await AerosLinkAccountService.SignUpAerosDrive(userInfo);

                Logger.Debug($"New user signup complete: signupResult={signupResult}", null, null);

                // Both flags must hold: the call has to succeed and its Result must be true. Any
                // other combination shows the failure dialog.
                if (signupResult.Success && signupResult.Result)
                {
                    Logger.Information("Successfully signedup", null, nameof(SignUp));
                    ToastNotificationService.Notify(Translations.WebDav_SignUp_Complete_Registration);
                    IsBusy = false;
                    await NavigationService.GoBack(true);
                }
                else
                {
                    Logger.Information("UnSuccessfully signedup", null, nameof(SignUp));

                    // A null error message falls back to a fixed English text.
                    string message = signupResult.ErrorMessage ?? "Unspecified error occurred during signup, please try again.";
                    await DialogService.ShowMessage(message, global::ConduitApp.App.AppName);
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the dialogs ends here. The user sees a generic
                // error, and the slide-out drawer is enabled again.
                IsBusy = false;
                Logger.Exception("Error signing up new user", ex);
                await DialogService.ShowMessageBox(Translations.PageErrorMessage, global::ConduitApp.App.AppName);
                NavigationService.SetSlideOutDrawerEnabled(true);
            }
            finally
            {
                // This runs on every exit path, so IsBusy is false once SignUp finishes, however
                // it ends.
                IsBusy = false;
            }
        }

        #endregion -- Private Helpers --
    }
}
