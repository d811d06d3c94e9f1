// Plays Android for the app: creates MainActivity on the main thread, runs its start, prints the page shown,
// and then takes a user's taps from standard input until "quit", the end of input, or the app closing.
using System;
using System.Linq;
using System.Threading;
using Android.OS;
using LANLADOR.ConduitApp.Droid;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var mainThread = new Handler(Looper.MainLooper);
var activity = default(MainActivity);

void OnMainThread(Action action)
{
    using (var done = new ManualResetEventSlim())
    {
        mainThread.Post(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            done.Set();
        });
        done.Wait();
    }
}

// What is on top: the last popup, else the page shown in the flyout's detail.
Page Shown() => PopupNavigation.Instance.PopupStack.LastOrDefault() as Page
    ?? ((Application.Current.MainPage as FlyoutPage)?.Detail as NavigationPage)?.CurrentPage
    ?? Application.Current.MainPage;

void PrintShown(Page page) => Console.WriteLine($"Shown: {page.GetType().Name} {page.Title}");

// The text a list row shows: its name, text, menu title, title or label, else the row itself.
string RowText(object row) => new[] { "Name", "Text", "MenuTitle", "Title", "Label" }.Select(name => row?.GetType().GetProperty(name)).FirstOrDefault(shown => shown != null)?.GetValue(row)?.ToString() ?? row?.ToString();

// The lists an object holds.
System.Collections.Generic.IEnumerable<System.Collections.IEnumerable> Lists(object holder) => holder.GetType().GetProperties()
    .Where(p => p.PropertyType.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType))
    .Select(p => (System.Collections.IEnumerable)p.GetValue(holder) ?? Array.Empty<object>());

// The rows of an expanded row's own lists, as the page shows them under it.
System.Collections.Generic.IEnumerable<object> SubRows(object row) =>
    row?.GetType().GetProperty("Expanded")?.GetValue(row) is true ? Lists(row).SelectMany(rows => rows.Cast<object>()) : Array.Empty<object>();

// The list of the page that shows a row, and where.
(ListView list, int index) ListOf(object row) => Elements(Shown()).OfType<ListView>()
    .Select(list => (list, list.ItemsSource?.Cast<object>().ToList().IndexOf(row) ?? -1))
    .FirstOrDefault(found => found.Item2 >= 0);

// The elements of a page, the page included.
System.Collections.Generic.IEnumerable<Element> Elements(Element element) =>
    new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Elements));

OnMainThread(() =>
{
    activity = new MainActivity();
    activity.PerformCreate(null);
    // The page that appeared while the app was built.
    PrintShown(Shown());
    Application.Current.PageAppearing += (sender, page) => PrintShown(page);
    activity.PerformStart();
    activity.PerformResume();
});

// The app closing (Activity.Finish) ends the program, as Android ends a finished app.
new Thread(() =>
{
    while (!activity.IsFinishing)
    {
        Thread.Sleep(100);
    }
    Environment.Exit(0);
}) { IsBackground = true }.Start();

Console.WriteLine("Commands: page | show [property] | tap <command> [parameter] | set <property> <value> | answer <button> | drawer <entry> | back | home | open | network <access> | bluetooth on|off | quit");
string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    OnMainThread(() =>
    {
        var context = Shown().BindingContext;
        switch (words[0])
        {
            case "page":
                Console.WriteLine($"Shown: {Shown().GetType().Name} {Shown().Title ?? context?.GetType().GetProperty("Title")?.GetValue(context)}");
                break;
            case "show":
                // Each simple property (text, number, true/false) of the view model, and each list a line a row.
                foreach (var shown in context.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (words.Length == 1 || p.Name == words[1])))
                {
                    var value = shown.GetValue(context);
                    if (value is IConvertible || (value == null && words.Length > 1))
                    {
                        Console.WriteLine($"{shown.Name}: {value}");
                    }
                    else if (value is System.Collections.IEnumerable rows && shown.PropertyType.IsGenericType)
                    {
                        Console.WriteLine($"{shown.Name}:");
                        foreach (var entry in rows)
                        {
                            Console.WriteLine($"  {RowText(entry)}");
                            foreach (var subRow in SubRows(entry))
                            {
                                Console.WriteLine($"    {RowText(subRow)}");
                            }
                        }
                    }
                }
                break;
            case "tap":
                // A parameter naming a row of the page's list stands for that row, as the row's own gesture passes it.
                var row = Lists(context).SelectMany(rows => rows.Cast<object>()).SelectMany(item => new[] { item }.Concat(SubRows(item)))
                    .FirstOrDefault(item => words.Length > 2 && RowText(item) == words[2]);
                var command = context.GetType().GetProperty(words[1]);
                // A command the page's view model does not have is the row's own, as its gesture or selection runs it.
                var target = command == null && row != null ? row : context;
                var tapped = (System.Windows.Input.ICommand)target.GetType().GetProperty(words[1]).GetValue(target);
                if (Elements(Shown()).OfType<Button>().Any(button => button.Command == tapped && !button.IsEnabled))
                {
                    Console.WriteLine($"Disabled: {words[1]}");
                    break;
                }
                // A row whose cell the page listens to is tapped in its list, so the page's handler hands the command what it passes.
                var (list, index) = command == null && row != null ? ListOf(row) : default;
                var cell = list?.TemplatedItems[index];
                if (cell != null && typeof(Cell).GetField("Tapped", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(cell) != null)
                {
                    list.NotifyRowTapped(index, cell);
                    break;
                }
                tapped.Execute(row ?? (words.Length > 2 ? words[2] : null));
                break;
            case "set":
                var property = context.GetType().GetProperty(words[1]);
                property.SetValue(context, Convert.ChangeType(words.Length > 2 ? words[2] : "", property.PropertyType));
                break;
            case "drawer":
                var menus = ((LANLADOR.ConduitApp.ViewModels.PageViewModels.DrawerPageViewModel)((FlyoutPage)Application.Current.MainPage).Flyout.BindingContext).DrawerComponentVM.Menus;
                menus.First(menu => menu.MenuTitle == line.Substring(7)).OnTapped.Execute(null);
                break;
            case "answer":
                Dialogs.Open.FirstOrDefault()?.Answer(words.Length > 1 ? string.Join(" ", words.Skip(1)) : null);
                break;
            case "back":
                // Android's back button, handed to the activity.
                activity.OnBackPressed();
                break;
            case "home":
                // The user leaves the app: the activity pauses and stops.
                activity.PerformPause();
                activity.PerformStop();
                break;
            case "open":
                // The user comes back to the app.
                activity.PerformStart();
                activity.PerformResume();
                break;
            case "network":
                Xamarin.Essentials.Connectivity.SetNetworkAccess((Xamarin.Essentials.NetworkAccess)Enum.Parse(typeof(Xamarin.Essentials.NetworkAccess), words[1], true));
                break;
            case "bluetooth":
                Android.Bluetooth.BluetoothAdapter.SetRadioEnabled(words[1] == "on");
                break;
        }
    });
}
