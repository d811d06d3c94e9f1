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

OnMainThread(() =>
{
    activity = new MainActivity();
    activity.PerformCreate(null);
    Application.Current.PageAppearing += (sender, page) => Console.WriteLine($"Shown: {page.GetType().Name} {page.Title}");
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

Console.WriteLine("Commands: page | tap <command> [parameter] | set <property> <value> | answer <button> | drawer <entry> | quit");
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
            case "tap":
                // A parameter naming a row of the page's list stands for that row, as the row's own gesture passes it.
                var row = context.GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType))
                    .SelectMany(p => ((System.Collections.IEnumerable)p.GetValue(context) ?? Array.Empty<object>()).Cast<object>())
                    .FirstOrDefault(item => words.Length > 2 && item?.GetType().GetProperty("Name")?.GetValue(item) as string == words[2]);
                ((System.Windows.Input.ICommand)context.GetType().GetProperty(words[1]).GetValue(context)).Execute(row ?? (words.Length > 2 ? words[2] : null));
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
        }
    });
}
