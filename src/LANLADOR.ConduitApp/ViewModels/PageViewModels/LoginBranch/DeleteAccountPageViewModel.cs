/*
 * View model for the delete-account page. The email and password entries are trimmed and checked
 * on every change, and the result is published as ValidEmailEntered. DeleteAccountCommand runs
 * DeleteAccount, which first signs in through Login with those credentials, then asks
 * AerosLinkAccountService to delete the account, and shows the outcome as a toast. After any
 * caught outcome of a successful sign-in it signs out again. IsBusy is shared across these steps:
 * it blocks repeat taps and is cleared on every path that this code handles.
 */
using LANLADOR.AppKit.Core.Exceptions;
using LANLADOR.AppKit.Core.Resources;
using System;
using System.Threading.Tasks;
using LANLADOR.ConduitApp.Behaviors.EntryValidators;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch
{
    /// <summary>
    /// The three lowercase image fields and the credential fields are public, and each is also
    /// wrapped by a notifying property below.
    /// </summary>
    public class DeleteAccountPageViewModel : BasePageViewModel
    {
        #region Properties

        public string circularAccountHeadIcon;
        public string circularLockIcon;
        public string deleteAccountPageImage;

        #endregion Properties

        #region Fields

        /// <summary>
        /// These start as empty strings, so AreEntriesValid and Login can read them before the user
        /// has typed anything.
        /// </summary>
        public string emailAddress = string.Empty;
        public string password = string.Empty;
        private bool validEmailEntered;

        #endregion Fields

        #region Constructors

        public DeleteAccountPageViewModel()
        {
            Logger.PageOpened($"Delete account page opened");

            circularLockIcon = Base64Images.CircularLockIcon;
            deleteAccountPageImage = Base64Images.SplashScreen;
            circularAccountHeadIcon = Base64Images.CircularAccountHeadIcon;

            DeleteAccountCommand = new Command(DeleteAccount);
        }

        #endregion Constructors

        #region Properties

        public Command DeleteAccountCommand { get; set; }

        public string CircularAccountHeadIcon
        {
            get => circularAccountHeadIcon;
            set
            {
                circularAccountHeadIcon = value;
                OnPropertyChanged(nameof(CircularAccountHeadIcon));
            }
        }

        public string CircularLockIcon
        {
            get => circularLockIcon;
            set
            {
                circularLockIcon = value;
                OnPropertyChanged(nameof(CircularLockIcon));
            }
        }

        public string DeleteAccountPageImage
        {
            get => deleteAccountPageImage;
            set
            {
                deleteAccountPageImage = value;
                OnPropertyChanged(nameof(DeleteAccountPageImage));
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                emailAddress = value.Trim();
                // Both setters recompute this flag, so it covers the email and the password
                // together and follows whichever field changed last.
                ValidEmailEntered = AreEntriesValid();
                OnPropertyChanged(nameof(EmailAddress));
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                ValidEmailEntered = AreEntriesValid();
                OnPropertyChanged(nameof(Password));
            }
        }

        public bool ValidEmailEntered
        {
            get => validEmailEntered;
            set
            {
                validEmailEntered = value;
                OnPropertyChanged(nameof(ValidEmailEntered));
            }
        }

        #endregion Properties

        #region Methods

        public bool AreEntriesValid()
        {
            // All four checks must pass: a non-empty email that EmailHelper accepts, and a
            // non-empty password that PasswordChecker accepts.
            return !string.IsNullOrEmpty(emailAddress) && EmailHelper.IsEmailValid(emailAddress)
                && password.Length > 0 && Classes.PasswordChecker.IsPasswordValid(Password);
        }

        public async Task<bool> Login()
        {
            // Missing credentials end here without any network call, and IsBusy is cleared because
            // DeleteAccount set it before calling.
            if (string.IsNullOrEmpty(emailAddress) || string.IsNullOrEmpty(Password))
            {
                IsBusy = false;
                // The email is tested first, so when both fields are empty the toast shows only
                // the username-required message.
                var reason = string.IsNullOrEmpty(emailAddress) ? Translations.ViewModel_Login_UsernameRequired : Translations.ViewModel_Login_PasswordRequired;
                ToastNotificationService.Notify(reason);
                Logger.Information("Invalid Username or password entered");
                return false;
            }

            // Only full Internet access passes this check, so NetworkAccess.ConstrainedInternet is
            // treated as offline.
            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                IsBusy = false;
                await DialogService.ShowMessage(Translations.AerosClient_CheckConnectivity_Message, Translations.AerosClient_NoConnectivity_Title);
                Logger.Information("No internet detected?");
                return false;
            }

            try
            {
                // A false result from SignIn and any exception from it both end at the final
                // return false.
                if (await AerosLinkAccountService.SignIn(emailAddress, Password))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Delete flow: sign in, request the deletion, show a toast for the outcome, then sign out.
        /// Each of these steps runs only after the one before it succeeds.
        /// </summary>
        private async void DeleteAccount(object obj)
        {
            Logger.UserInteraction("user tapped the delete account button");

            // This check ignores taps while an earlier request is still running.
            if (IsBusy) return;

            IsBusy = true;

            // Login clears IsBusy on its own early returns, and the else branch below clears it
            // when sign-in fails.
            var loggedIn = await Login();
            if (loggedIn)
            {
                try
                {
                    ToastNotificationService.Notify(Translations.SendingRequest);

                    var deleteAccountResult = await AerosLinkAccountService.DeleteAccount();

                    if (deleteAccountResult)
                    {
                        Logger.Information("Successfully sent the Delete account request", null, nameof(DeleteAccount));
                        ToastNotificationService.Notify(Translations.AccountDeleteSent);
                    }
                    else
                    {
                        ToastNotificationService.Notify(Translations.AccountDeleteFailed);
                    }
                }
                catch (AggregateException ex)
                {
                    Logger.Error($"Aggregate Error trying to delete the account:{ex.Flatten()}");
                    ToastNotificationService.Notify(Translations.AccountDeleteFailed);
                }
                catch (LANLADORApiRequestFailedException e)
                {
                    // The inner try sends any failure while reading JsonMessage to the generic
                    // failure toast.
                    try
                    {
                        // The server codes are tested in this order, so a message that holds both
                        // codes shows the leave-organisations text.
                        if (e.JsonMessage.Contains("ORGS_ARE_SET"))
                        {
                            Logger.Error($"Aggregate Error trying to delete the account:{e}");
                            ToastNotificationService.Notify(Translations.AccountDeleteFailedMustLeaveOrgsFirst);
                        }
                        else if (e.JsonMessage.Contains("USER_IS_ADMIN"))
                        {
                            Logger.Error($"Aggregate Error trying to delete the account:{e}");
                            ToastNotificationService.Notify(Translations.AccountDeleteFailedCannotBeAdmin);
                        }
                        else
                        {
                            Logger.Error($"Aggregate Error trying to delete the account:{e}");
                            ToastNotificationService.Notify(Translations.AccountDeleteFailed);
                        }
                    }
                    catch
                    {
                        Logger.Error($"Aggregate Error trying to delete the account:{e}");
                        ToastNotificationService.Notify(Translations.AccountDeleteFailed);
                    }

                    // This log line runs after the inner handling on every path through this
                    // catch.
                    Logger.Error($"Error trying to delete the account:{e}");
                }
                finally
                {
                    // IsBusy is cleared before the sign-out call, so the button is usable again
                    // while the sign-out is still running.
                    IsBusy = false;
                }

                // The user is signed out after every caught outcome of the delete request, whether
                // or not the deletion was accepted.
                await AerosLinkAccountService.SignOut(false, default);
            }
            else
            {
                ToastNotificationService.Notify(Translations.AccountDeleteFailed);
                IsBusy = false;
            }
        }

        #endregion Methods
    }
}
