/*
 * View model for a generic popup that asks the user for one line of text. It shows a title, a
 * message and a hint, and the entry starts with the given text. OK copies the entered text into
 * Result and Cancel sets Result to the empty string; each then closes the popup.
 */
using LANLADOR.ConduitApp.ViewModels.Base;
using Microsoft.AppCenter.Analytics;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    public class GatherThroughPopupOkCancelPopupViewModel : BasePopupViewModel
    {
        #region members / BindableObjectsm

        private string enteredText;

        public GatherThroughPopupOkCancelPopupViewModel(string message, string title, string hintText, string StartingText)
        {
            Logger.PageOpened("Generic Gather Through Popup Cancel opened, Title is \"" + title + "\"");
            Hint = hintText;
            Title = title;
            Message = message;
            EnteredText = StartingText;
            OkTapped = new Command(OK);
            CancelTapped = new Command(Cancel);
        }

        public Command CancelTapped { get; set; }

        public string EnteredText
        {
            get => enteredText;
            set
            {
                enteredText = value;
                OnPropertyChanged();
            }
        }

        public string Hint { get; set; }

        public string Message { get; set; }

        public Command OkTapped { get; set; }

        /// <summary>
        /// Result is null until a button is pressed. Pressing OK with empty text also gives the
        /// empty string, so that case cannot be told apart from Cancel.
        /// </summary>
        public string Result; 

        #endregion

        # region commands

        private async void Cancel(object obj){
            Logger.UserInteraction("Cancel Tapped on Gather Through Popup Ok Cancel");
            Result = "";
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void OK(object obj){
            Logger.UserInteraction("Ok Tapped on Gather Through Popup Ok Cancel");
            Result = EnteredText;
            await PopupNavigation.Instance.PopAsync(true);
        }

        #endregion
    }
}
