// Stand-in for Rg.Plugins.Popup (not served here): the Android back button handed on by the activity.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// The popup on top gets the back button and is closed unless it handles it; true when there was one.
        /// With no popup open, the activity's own back handling runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
            {
                PopupNavigation.Instance.RemovePageAsync(top);
            }
            return true;
        }
    }
}
