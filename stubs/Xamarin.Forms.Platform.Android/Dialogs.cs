// Stand-in for the Android dialogs of Xamarin.Forms: alerts, action sheets and prompts stay open until answered.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An open dialog: its texts and buttons, answered by Answer(button text, or the prompt's text).
    /// </summary>
    public class Dialog
    {
        private readonly Action<string> answer;

        internal Dialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(button => button != null).ToList();
            this.answer = answer;
        }

        public IReadOnlyList<string> Buttons { get; }
        public string Kind { get; }
        public string Message { get; }
        public string Title { get; }

        /// <summary>
        /// An Android dialog can be answered only through its buttons or its entry; here any text
        /// is taken, so an alert answered with a text other than Accept, or with null, gives false.
        /// </summary>
        public void Answer(string button)
        {
            Dialogs.Close(this);
            answer(button);
        }

        public override string ToString()
        {
            return $"{Kind}: {Title} - {Message} [{string.Join(" | ", Buttons)}]";
        }
    }

    public static class Dialogs
    {
        private static readonly List<Dialog> open = new List<Dialog>();
        private static bool listening;

        /// <summary>
        /// Raised on the main thread when a dialog opens.
        /// </summary>
        public static event Action<Dialog> Opened;

        public static IReadOnlyList<Dialog> Open
        {
            get
            {
                lock (open)
                {
                    return open.ToList();
                }
            }
        }

        internal static void Listen()
        {
            if (listening)
            {
                return;
            }
            listening = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Dialogs), Page.AlertSignalName, (page, args) =>
                Show(new Dialog("Alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, button => args.SetResult(button != null && button == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Dialogs), Page.ActionSheetSignalName, (page, args) =>
                Show(new Dialog("ActionSheet", args.Title, null, new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }), args.SetResult)));
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(Dialogs), Page.PromptSignalName, (page, args) =>
                Show(new Dialog("Prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, args.SetResult)));
        }

        internal static void Close(Dialog dialog)
        {
            lock (open)
            {
                open.Remove(dialog);
            }
        }

        private static void Show(Dialog dialog)
        {
            lock (open)
            {
                open.Add(dialog);
            }
            Console.WriteLine(dialog);
            Opened?.Invoke(dialog);
        }
    }
}
