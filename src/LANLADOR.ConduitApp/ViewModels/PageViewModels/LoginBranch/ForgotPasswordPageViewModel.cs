/*
 * View model for the forgot-password page. EmailAddress trims and validates its input on each
 * change and publishes the result as ValidEmailEntered. ForgotPasswordCommand runs ForgotPassword,
 * which sends a reset request for the current address through AerosLinkAccountService. A finally
 * block turns the success flag into a toast and clears IsBusy, so the user gets feedback once per
 * request.
 */
using LANLADOR.AppKit.Core.Exceptions;
using LANLADOR.AppKit.Core.Resources;
using System;
using LANLADOR.ConduitApp.Behaviors.EntryValidators;
using LANLADOR.ConduitApp.Resources;
using Xamarin.Forms;
using LANLADOR.ConduitApp.ViewModels.Base;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels.LoginBranch
{
    public class ForgotPasswordPageViewModel : BasePageViewModel
    {
        #region Properties

        public string circularAccountHeadIcon;
        public string forgotPasswordPageImage;

        #endregion Properties

        #region Fields

        /// <summary>
        /// This starts empty, so IsEmailValid returns false before the user types anything.
        /// </summary>
        public string emailAddress = string.Empty;
        private bool validEmailEntered;

        #endregion Fields

        #region Constructors

        public ForgotPasswordPageViewModel()
        {
            Logger.PageOpened("The forgot password page was opened");

            forgotPasswordPageImage = Base64Images.SplashScreen;
            circularAccountHeadIcon = Base64Images.CircularAccountHeadIcon;
            ForgotPasswordCommand = new Command(ForgotPassword);
        }

        #endregion Constructors

        #region Properties

        public string CircularAccountHeadIcon
        {
            get => circularAccountHeadIcon;
            set
            {
                circularAccountHeadIcon = value;
                OnPropertyChanged(nameof(CircularAccountHeadIcon));
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                emailAddress = value.Trim();
                ValidEmailEntered = IsEmailValid();
                OnPropertyChanged(nameof(EmailAddress));
            }
        }

        public Command ForgotPasswordCommand { get; set; }

        public string ForgotPasswordPageImage
        {
            get => forgotPasswordPageImage;
            set
            {
                forgotPasswordPageImage = value;
                OnPropertyChanged(nameof(ForgotPasswordPageImage));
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

        /// <summary>
        /// The null-or-empty test comes before EmailHelper is consulted, so an empty entry is
        /// rejected without calling it.
        /// </summary>
        public bool IsEmailValid() => !string.IsNullOrEmpty(emailAddress) && EmailHelper.IsEmailValid(emailAddress);

        private async void ForgotPassword(object obj)
        {
            Logger.Information($"Forgot password tapped with email address :{EmailAddress}");

            // This check ignores taps while an earlier request is still running.
            if (IsBusy) return;

            IsBusy = true;

            // success stays false unless RequestPasswordReset returns true, so every other path
            // ends with the failure toast.
            var success = false;
            try
            {
                ToastNotificationService.Notify(Translations.SendingRequest);
                success = await AerosLinkAccountService.RequestPasswordReset(EmailAddress);
            }
            catch (AggregateException e)
            {
                Logger.Error($"Aggregate Error trying to reset the password:{e.Flatten()}");
                success = false;
            }
            catch (LANLADORApiRequestFailedException e)
            {
                Logger.Error($"Error trying to reset the password:{e}");
                success = false;
            }
            finally
            {
                // Because the toast is in finally, an exception of any other type still shows the
                // failure toast and clears IsBusy before it leaves the method.
                if (success)
                {
                    Logger.Information("Password Request successfully sent!");
                    ToastNotificationService.Notify(Translations.PasswordResetSent);
                }
                else
                {
                    Logger.Warning("Generic error for the password request");
                    ToastNotificationService.Notify(Translations.PasswordResetFailed);
                }
                IsBusy = false;
            }
        }


        #endregion Methods
    }
}
