using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LANLADOR.AppKit.aeRosLink.Models;
using LANLADOR.AppKit.Core;
using LANLADOR.ConduitApp.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.AppKit.Core.Resources;
using System.Runtime.CompilerServices;
using LANLADOR.ConduitApp.Pages.Bases;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LANLADOR.ConduitApp.ViewModels.PageViewModels
{
    /// <summary>
    /// Select organization page view model.
    /// </summary>
    ///
    public class SelectOrganizationPageViewModel : BasePageViewModel
    {
        #region Fields

        //We set this as a public variable because its used to update the selection of the selections, see the refresh method
        public IOrganizationListViewItemViewModel SelectedOrganization;

        /// <summary>
        /// Prompt shown above the list; OnAppearing resets it to the translated "select
        /// organization" text.
        /// </summary>
        private string mainText;

        private ObservableCollection<IOrganizationListViewItemViewModel> organizations;

        /// <summary>
        /// Set only by a successful SelectOrganization call and cleared on every OnAppearing;
        /// nothing shown here reads it.
        /// </summary>
        private bool OrgSelected;

        private bool orgSelectionRequired;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// select organization page constructor.
        /// </summary>
        public SelectOrganizationPageViewModel()
        {
            // Commands and the collection are created before OrgSelectionRequired is set, because
            // that setter queues drawer work that must run after the page is built.
            Logger.PageOpened("Select organization page opened");
            SelectCommand = new Command(SelectButtonTapped);
            Organizations = new ObservableCollection<IOrganizationListViewItemViewModel>();
            // Starts as true, so the slide-out drawer stays disabled until a selection has been
            // made.
            OrgSelectionRequired = true;
        }

        #endregion Constructors

        #region Properties

        public string MainText
        {
            get => mainText;
            set
            {
                mainText = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<IOrganizationListViewItemViewModel> Organizations
        {
            get => organizations;
            set
            {
                organizations = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter raises no property change; its only effect is to enable the slide-out drawer
        /// when false and disable it when true.
        /// </summary>
        public bool OrgSelectionRequired
        {
            get => orgSelectionRequired;
            set
            {
                orgSelectionRequired = value;
                // The nested posts push the drawer change back two main-thread turns, so it lands
                // after any work already queued for this page.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.SetSlideOutDrawerEnabled(!value);

                    });
                });
            }
        }

        public Command SelectCommand { get; set; }

        #endregion Properties

        #region override

        /// <summary>
        /// async void, so an exception escaping Refresh cannot be awaited by the caller; Refresh
        /// catches its own failures for that reason.
        /// </summary>
        public override async void OnAppearing()
        {
            MainText = Translations.SelectOrganization;
            OrgSelected = false;

            // If orginization is required to be selected, disable the menu pop
            if (OrgSelectionRequired)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                 {
                     NavigationService.SetSlideOutDrawerEnabled(false);
                 });
            }

            // Refresh the org list
            await Refresh(null);
        }

        /// <summary>
        /// Always enables the drawer on leaving, whatever OrgSelectionRequired is, so another page
        /// is never left with the menu locked.
        /// </summary>
        public override void OnDisappearing()

        {
            // re-anable the menu, just in case the user tried to navigate away from the page
            MainThread.BeginInvokeOnMainThread(() =>
            {
                NavigationService.SetSlideOutDrawerEnabled(true);
            });
        }
        #endregion override

        #region Methods

        /// <summary>
        /// A null or empty userOrgs makes it fetch the list from the account service. Any failure,
        /// including an empty result, signs the user out.
        /// </summary>
        public async Task Refresh(List<IOrganization> userOrgs)
        {
            try
            {
                try
                {
                    Logger.Information("Refreshing available Organizations");
                    // IsBusy is cleared in the outer finally, so it resets even if the sign-out in
                    // the catch throws.
                    IsBusy = true;

                    // If the orgs isnt passed we will fetch them
                    if (userOrgs == null || !userOrgs.Any())
                    {
                        var orgs = await AerosLinkAccountService.GetOrganizations();
                        // Cast throws if an element is not an IOrganization; the catch below turns
                        // that into a sign-out too.
                        userOrgs = orgs.Cast<IOrganization>().ToList();
                    }

                    //should not happen
                    if (userOrgs == null || userOrgs.Count == 0)
                        throw new Exception("No organizations found");

                    //fill our organizations list view
                    Organizations = new ObservableCollection<IOrganizationListViewItemViewModel>();
                    foreach (var org in userOrgs)
                    {
                        Organizations.Add(new IOrganizationListViewItemViewModel(org,
                            new Command(OrgTappedFromUI),
                            ColorResources.LANLADORBlueTextColor,
                            ColorResources.PrimaryTextColor,
                            ColorResources.OrganizationListViewSelectedColor));
                    }
                    // The previously chosen organization comes from the account service, not from
                    // this list, so it can name an org the user no longer belongs to.
                    var selectedOrgId = AerosLinkAccountService.Organization?.Id;
                    if (string.IsNullOrEmpty(selectedOrgId))
                    {
                        //if no organization is selected go select the first in the list

                        OrgTapped(Organizations.FirstOrDefault());
                    }
                    //if there is a previously selected organization we need to see if the user still has access to the org, and if so we need to mark it is selected in the list

                    else
                    {
                        //go see if the user still has acess to the previously selected organization
                        SelectedOrganization = Organizations.FirstOrDefault(e => e.Org.Id == selectedOrgId);

                        // if we cant find it, it doesn't exist so we will just select one in the list and we will also force them to pick an organization
                        if (SelectedOrganization == null)
                        {
                            await DialogService.ShowMessage("User is no longer authorized to use previously selected Organization [name=" + AppSettings.SelectedOrganizationName + ", id=" + selectedOrgId + "].", "Not authorized");

                            // This calls async void OrgTapped without awaiting it, so selection
                            // and its dialogs run on after Refresh returns.
                            OrgTapped(Organizations.FirstOrDefault());
                            // Making the choice required again keeps the drawer disabled so the
                            // user has to confirm a new organization.
                            OrgSelectionRequired = true;
                        }
                        else
                        {
                            //mark it as selected if the user still has permission to see it
                            SelectedOrganization.Selected = true;
                        }

                    }

                }
                catch (Exception ex)
                {
                    Logger.Exception("Exception thrown while refreshing list of aeRoFlex organizations.", ex);
                    //if we fail logout so they can log back in possibly refreshing their token or perms
                    await AerosLinkAccountService.SignOut(true);
                }

            }
            finally
            {
                //no matter what we need to make sure this is turn off
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns false only when the org is invalid or the service rejects it. An exception is
        /// logged and still returns true, so callers do not refresh after a crash.
        /// </summary>
        public async Task<bool> SelectOrganization(IOrganization selectedOrg)
        {
            try
            {
                Logger.Information("Selected the organization :" + selectedOrg);
                // Validity is checked first so a revoked org is never sent to SelectOrganization.
                if (!await AerosLinkAccountService.IsOrganizationValid(selectedOrg.Id))
                {
                    await DialogService.ShowMessage("User is no longer authorized to use this Organization. First valid organization has been selected.", "Not authorized");
                    Logger.Warning("User does not have access to this organization.");
                    return false;
                }

                OrgSelected = await AerosLinkAccountService.SelectOrganization(selectedOrg.Id);
                if (!OrgSelected)
                {
                    await DialogService.ShowMessage("There was an issue selecting the organization.  Please try again.", "Warning");
                    Logger.Warning("generic failed to select oranization. does the user still have permission");
                    return false;
                }
                ToastNotificationService.Notify(string.Format(Translations.ViewModel_Switching_Toast_Message, selectedOrg.Name));
                // Which info dialog appears depends on the display name prefix, e.g. "Personal
                // Folder (jo)" gets the personal message and any other name the shared one.
                var personalFolderMessage = selectedOrg.Name.StartsWith("Personal Folder");
                await DialogService.ShowMessage(personalFolderMessage
                        ? Translations.PersonalFolderSelectMessage
                        : Translations.SharedFolderSelectMessage,
                    Translations.ForYourInfo);
            }
            catch (Exception ex)
            {
                Logger.Exception("Exception thrown while selecting new organization.", ex);
            }

            return true;
        }

        #endregion Methods

        #region events

        /// <summary>
        /// Marks exactly one row selected and all the others unselected, then asks the service to
        /// switch. A false result refreshes the list, and that refresh may auto-select again.
        /// </summary>
        private async void OrgTapped(object obj)
        {
            Logger.UserInteraction("user taped on an organization");
            //set the tapped organization to selected
            var tappedOrg = obj as IOrganizationListViewItemViewModel;
            foreach (var org in Organizations)
            {
                if (org != tappedOrg)
                {
                    org.Selected = false;
                }
                else
                {
                    // A null tappedOrg, from an empty list, matches no row, so every row is
                    // cleared; the .Org access below then throws inside async void.
                    tappedOrg.Selected = true;
                }
            }

            // Update our selected organization viewmodel
            SelectedOrganization = tappedOrg;

            // If the select organization fails then refresh the list so the data is accurate

            if (!await SelectOrganization(SelectedOrganization.Org))
            {
                // If we dont have permission to an org try refreshing the list
                await Refresh(null);
            }
        }

        /// <summary>
        /// OrgTapped is not awaited, so the page pops to root while the selection dialogs may still
        /// be pending.
        /// </summary>
        private async void OrgTappedFromUI(object obj)
        {
            OrgTapped(obj);
            await NavigationService.PopToRoot();
        }

        private async void SelectButtonTapped(object obj)
        {
            Logger.UserInteraction("USer tapped the back button on the select organization page");
            await NavigationService.PopToRoot();
        }

        #endregion events
    }
}
