/*
 * Drives the popup where the user sets the default project, end, cable, fiber and pairing names
 * used for saved results. The constructor loads every value from AppSettings, and each text setter
 * strips characters that a result file name cannot hold as the value is assigned. Choosing a
 * pairing mode rebuilds the PairingOptions list and pulls PairingSelected back into it. Save
 * checks the names, writes every value back to AppSettings, sets WasOkPressed and closes the
 * popup. Back and Cancel close it without writing anything.
 */
using System;
using System.Collections.ObjectModel;
using LANLADOR.AppKit.Core;
using LANLADOR.AppKit.Core.Resources;
using LANLADOR.ConduitApp.ViewModels.Base;
using LANLADOR.ConduitApp.ViewModels.ControlsViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels;
using LANLADOR.ConduitApp.ViewModels.PageViewModels.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;


namespace LANLADOR.ConduitApp.ViewModels.PopupViewModels
{
    public class ConfigureInspectionNamingPopupViewModel : BasePopupViewModel
    {
        #region Members / BindingProperties

        /// <summary>
        /// Backing fields for the bound properties below. Assigning them directly skips the
        /// character filtering and the change notification that their setters perform.
        /// </summary>
        public string cableNumber;
        public bool dontShowAgain;
        public string end1Name;
        public string end2Name;
        public bool pairingModeNotNone;
        public string pairingModeSelected;
        public string pairingSelected;
        public string projectName;
        /// <summary>
        /// Becomes true only on a successful save. Back, Cancel or a failed check leave it false,
        /// which tells a save apart from a dismissal once the popup is gone.
        /// </summary>
        public bool WasOkPressed;

        public ConfigureInspectionNamingPopupViewModel()
        {
            Logger.PageOpened("The configure inspection naming popup has been opened");

            Title = Translations.SaveResultsTo;
            SaveTapped = new Command(OnSaveTapped);
            BackTapped = new Command(OnBackTapped);
            CancelTapped = new Command(OnCancelTapped);

            // Each name goes through its setter here, so a stored value is filtered again as it
            // loads.
            ProjectName = AppSettings.UnamedSaveProject;
            End2Name = AppSettings.UnamedSaveEnd2;
            End1Name = AppSettings.UnamedSaveEnd1;
            CableNumber = AppSettings.UnamedSaveCable;
            FiberNumber = AppSettings.UnamedSaveFiberNumber;

            PairingModeOptions.Add(Translations.None);
            PairingModeOptions.Add(Translations.Mating);
            PairingModeOptions.Add(Translations.Documentation);
            PairingModeOptions.Add(Translations.InputOutput);
            PairingModeOptions.Add(Translations.Cleaning);
            // Setting the mode first fills PairingOptions. Because PairingSelected is still null
            // at that point, the mode setter sets it to that mode's first choice. The next line
            // then replaces it with the stored pairing, so the stored value wins even if it is not
            // in the rebuilt list.
            PairingModeSelected = AppSettings.UnamedPairingMode;
            PairingSelected = AppSettings.UnamedPairing;

            // The checkbox is worded the opposite way to the setting, so the value is inverted
            // here and inverted back on save.
            DontShowAgain = !AppSettings.ShowPopupOnEachOffload;
        }

        public Command BackTapped { get; set; }

        public string CableNumber
        {
            get => cableNumber;
            set
            {
                // The cleaned value is what gets stored and announced. A two-way bound entry
                // therefore shows the filtered text, which can differ from what was typed.
                cableNumber = NonAllowedCharacterRemover(value);
                OnPropertyChanged();
            }
        }

        public Command CancelTapped { get; set; }

        public bool DontShowAgain
        {
            get => dontShowAgain;
            set
            {
                dontShowAgain = value;
                OnPropertyChanged();
            }
        }

        public string End1Name
        {
            get => end1Name;
            set
            {
                end1Name = NonAllowedCharacterRemover(value);
                OnPropertyChanged();
            }
        }
        public string End2Name
        {
            get => end2Name;
            set
            {
                end2Name = NonAllowedCharacterRemover(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is a plain auto-property with no filtering and no change notification. The
        /// constructor and the save copy it to and from AppSettings as is.
        /// </summary>
        public int FiberNumber { get; set; }

        /// <summary>
        /// Set only by the PairingModeSelected setter: false for None and true for the four other
        /// modes. A mode matching none of them leaves it unchanged.
        /// </summary>
        public bool PairingModeNotNone
        {
            get => pairingModeNotNone;
            set
            {
                pairingModeNotNone = value;
                OnPropertyChanged();
            }
        }

        // Lists the options for Pairing type ex: Jumper, Bulkhead, Input, Output, Etc.
        public string PairingModeSelected
        {
            get => pairingModeSelected;
            set
            {
                pairingModeSelected = value;
                Logger.Information("a Pairing Mode has been selected. Current Pairing mode is \"" + pairingModeSelected + "\"");
                OnPropertyChanged();

                // Each recognised mode replaces PairingOptions with its own choices. It keeps
                // PairingSelected only if that value is one of those choices; otherwise it resets
                // it to the first choice. For example, switching to Mating while AsFound is
                // selected gives the options Jumper and Bulkhead and resets the pairing to Jumper.
                // Switching to Mating while Bulkhead is selected keeps Bulkhead. A value matching
                // none of the five translated strings leaves both the options and the pairing
                // untouched.
                if (pairingModeSelected == Translations.None)
                {
                    PairingOptions.Clear();
                    PairingOptions.Add(Translations.None);
                    // This guard skips a redundant set, and with it an extra log line and change
                    // notification.
                    if (PairingSelected != Translations.None)
                        PairingSelected = Translations.None;
                    PairingModeNotNone = false;
                }

                if (pairingModeSelected == Translations.Mating)
                {
                    PairingOptions.Clear();
                    PairingOptions.Add(Translations.Jumper);
                    PairingOptions.Add(Translations.Bulkhead);
                    if (PairingSelected != Translations.Jumper && PairingSelected != Translations.Bulkhead)
                        PairingSelected = Translations.Jumper;
                    PairingModeNotNone = true;
                }

                if (pairingModeSelected == Translations.Documentation)
                {
                    PairingOptions.Clear();
                    PairingOptions.Add(Translations.AsFound);
                    PairingOptions.Add(Translations.AsBuilt);
                    if (PairingSelected != Translations.AsFound && PairingSelected != Translations.AsBuilt)
                        PairingSelected = Translations.AsFound;
                    PairingModeNotNone = true;
                }

                if (pairingModeSelected == Translations.InputOutput)
                {
                    PairingOptions.Clear();
                    PairingOptions.Add(Translations.Input);
                    PairingOptions.Add(Translations.Output);
                    if (PairingSelected != Translations.Input && PairingSelected != Translations.Output)
                        PairingSelected = Translations.Input;
                    PairingModeNotNone = true;
                }

                if (pairingModeSelected == Translations.Cleaning)
                {
                    PairingOptions.Clear();
                    PairingOptions.Add(Translations.Before);
                    PairingOptions.Add(Translations.After);
                    if (PairingSelected != Translations.Before && PairingSelected != Translations.After)
                        PairingSelected = Translations.Before;
                    PairingModeNotNone = true;
                }
            }
        }

        // lists the options for pairing  ex: for a pairing mode of mating, the options are Jumper and Bulckhead
        public string PairingSelected
        {
            get => pairingSelected;
            set
            {
                pairingSelected = value;
                Logger.Information("a Pairing has been selected. Current Pairing is \"" + pairingSelected + "\"");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PairingModeOptions is fixed after construction. PairingOptions is cleared and refilled
        /// in place on each mode change, so bound pickers see the collection change rather than a
        /// new instance.
        /// </summary>
        public ObservableCollection<string> PairingModeOptions { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> PairingOptions { get; set; } = new ObservableCollection<string>();

        public string ProjectName
        {
            get => projectName;
            set
            {
                projectName = NonAllowedCharacterRemover(value);
                OnPropertyChanged();
            }
        }

        public Command SaveTapped { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Back and Cancel behave the same way: they close the popup and leave AppSettings and
        /// WasOkPressed untouched.
        /// </summary>
        private async void OnBackTapped(object obj)
        {
            Logger.UserInteraction("The user pressed the back button on the configure inspection naming popup");
            await NavigationService.PopPopup(true);
        }

        private async void OnCancelTapped(object obj)
        {
            Logger.UserInteraction("The user pressed the Cancel button on the configure inspection naming popup");
            await NavigationService.PopPopup(true);
        }

        private async void OnSaveTapped(object obj)
        {
            Logger.UserInteraction("The user pressed the Save button on the configure inspection naming popup");
            // The checks run in order and stop at the first failure, which shows one toast and
            // keeps the popup open. The cable number may be empty. A name typed as only spaces
            // arrives here empty, because the setters drop spaces.
            if (string.IsNullOrWhiteSpace(ProjectName))
            {
                Logger.Information("The user entered an empty name for the project name. sending a toast");
                ToastNotificationService.NotifyFail(Translations.PleaseEnterAProjectName);
            }
            else if (string.IsNullOrWhiteSpace(End1Name) || string.IsNullOrWhiteSpace(End2Name))
            {
                Logger.Information("The user entered an empty name for the End1 or End2 name. sending a toast");
                ToastNotificationService.NotifyFail(Translations.PleaseEnterBothEndNames);
            }
            else
            {
                // Settings are written only after both checks pass, so a failed save changes
                // nothing that is stored.
                AppSettings.UnamedSaveProject = ProjectName;
                AppSettings.UnamedSaveEnd1 = End1Name;
                AppSettings.UnamedSaveEnd2 = End2Name;
                AppSettings.UnamedSaveCable = CableNumber;
                AppSettings.UnamedSaveFiberNumber = FiberNumber;
                AppSettings.UnamedPairingMode = PairingModeSelected;
                AppSettings.UnamedPairing = PairingSelected;
                AppSettings.ShowPopupOnEachOffload = !DontShowAgain;
                Logger.Information("The user successfully modified the inspection naming settings. the settings are set as follows");
                Logger.Information("UnamedSaveProject:" + AppSettings.UnamedSaveProject);
                Logger.Information("UnamedSaveEnd1:" + AppSettings.UnamedSaveEnd1);
                Logger.Information("UnamedSaveEnd2:" + AppSettings.UnamedSaveEnd2);
                Logger.Information("UnamedSaveCable:" + AppSettings.UnamedSaveCable);
                Logger.Information("UnamedSaveFiberNumber:" + AppSettings.UnamedSaveFiberNumber.ToString());
                Logger.Information("UnamedPairingMode:" + AppSettings.UnamedPairingMode);
                Logger.Information("UnamedPairing:" + AppSettings.UnamedPairing);

                // This is set before closing, so it is already true when the popup's dismissal is
                // observed.
                WasOkPressed = true;

                await NavigationService.PopPopup(true);
            }
        }

        /// <summary>
        /// this removes any characters not allowed from the name
        /// the .tsp file format doesn't allow /\?%*:|"# _ -
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string NonAllowedCharacterRemover(string s)
        {
            // Splitting on the disallowed characters, dropping empty entries and joining with
            // nothing deletes every occurrence of them. For example, "Site A/Rack-3" splits into
            // "Site", "A", "Rack" and "3" and becomes "SiteARack3". Spaces are removed as well.
            char[] delimiters = new char[] { '/', '\\', '?', '%', '*', ':', '|', '"', '#', '_', '-', ' ' };
            string[] tags = s.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            return string.Join("", tags);
        }

        # endregion
    }
}
