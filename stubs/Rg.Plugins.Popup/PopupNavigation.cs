// Stand-in for Rg.Plugins.Popup (not served here): the popup stack behind PopupNavigation.Instance, without drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>The open popups, bottom first; the last one is on top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> Default = new Lazy<IPopupNavigation>(() => new PopupStackNavigation());

        public static IPopupNavigation Instance => Default.Value;
    }

    /// <summary>
    /// Pushing parents the page to Application.Current (so bindings and resources resolve) and sends it
    /// Appearing; popping sends Disappearing and unparents it. The work runs on the Forms main thread when one
    /// is set up and the caller is off it, else on the caller's thread.
    /// </summary>
    internal sealed class PopupStackNavigation : IPopupNavigation
    {
        private readonly object gate = new object();
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (gate)
                {
                    return stack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            return OnMainThread(() =>
            {
                lock (gate)
                {
                    if (stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    }
                    stack.Add(page);
                }
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage top;
                lock (gate)
                {
                    if (stack.Count == 0)
                    {
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    }
                    top = stack[stack.Count - 1];
                }
                Remove(top);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                List<PopupPage> pages;
                lock (gate)
                {
                    if (stack.Count == 0)
                    {
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    }
                    pages = stack.ToList();
                }
                pages.Reverse();
                foreach (var page in pages)
                {
                    Remove(page);
                }
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            return OnMainThread(() =>
            {
                lock (gate)
                {
                    if (!stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                    }
                }
                Remove(page);
            });
        }

        private void Remove(PopupPage page)
        {
            lock (gate)
            {
                if (!stack.Remove(page))
                {
                    return;
                }
            }
            page.SendDisappearing();
            page.Parent = null;
        }

        private static Task OnMainThread(Action work)
        {
            if (FormsMainThreadIsElsewhere())
            {
                return Device.InvokeOnMainThreadAsync(work);
            }

            try
            {
                work();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        /// <summary>True when Forms has a main thread (Forms.Init ran) and this is not it.</summary>
        private static bool FormsMainThreadIsElsewhere()
        {
            try
            {
                return Device.IsInvokeRequired;
            }
            catch (InvalidOperationException)
            {
                // Device.PlatformServices is not set: there is no Forms main thread to go to.
                return false;
            }
        }
    }
}
