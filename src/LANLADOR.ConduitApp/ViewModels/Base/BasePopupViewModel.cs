/*
 * Base for popup view models: a subset of App's services as pass-through properties, a Title that
 * raises PropertyChanged on each set, and Pop to close the top popup.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ConduitApp;
using LANLADOR.AppKit.Core.Interfaces.AppSettings;
using LANLADOR.ConduitApp.Interfaces;
using LANLADOR.ConduitApp.Services;

namespace LANLADOR.ConduitApp.ViewModels.Base
{
    /// <summary>
    /// View model of a popup.
    /// </summary>
    public class BasePopupViewModel : INotifyPropertyChanged
    {
        private string title;

        public event PropertyChangedEventHandler PropertyChanged;

        public AbstractAppSettings AppSettings => App.AppSettings;
        public Logger Logger => App.Logger;
        public NavigationService NavigationService => App.NavigationService;
        public IToastNotificationService ToastNotificationService => App.ToastNotificationService;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Closes the popup on top.
        /// </summary>
        public void Pop()
        {
            // Pops whichever popup is on top of the popup stack, not necessarily this one; the
            // task is not awaited, so Pop returns before the popup closes.
            NavigationService.PopPopup();
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
