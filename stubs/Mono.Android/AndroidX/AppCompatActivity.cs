// Stand-in for AndroidX.AppCompat.App.AppCompatActivity: the activity base Forms' activity derives from.
namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
