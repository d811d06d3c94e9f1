// Stand-in for Android.App.Activity: the lifecycle the host drives on the main thread, permission requests (always granted) and activity starts (printed).
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// A screen of the app. The host plays Android: it calls PerformCreate, PerformStart, PerformResume,
    /// PerformPause, PerformStop and PerformDestroy, each of which runs the matching On… method on the
    /// main thread and returns when it is done (an exception it throws comes back to the host).
    /// </summary>
    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public void PerformCreate(Bundle savedInstanceState) => MainThreadRunner.Run(() => OnCreate(savedInstanceState));

        public void PerformStart() => MainThreadRunner.Run(OnStart);

        public void PerformResume() => MainThreadRunner.Run(OnResume);

        public void PerformPause() => MainThreadRunner.Run(OnPause);

        public void PerformStop() => MainThreadRunner.Run(OnStop);

        public void PerformDestroy() => MainThreadRunner.Run(OnDestroy);

        /// <summary>Android's back button; by default the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>Marks the activity as finishing and says so; the host decides what happens next.</summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            Console.WriteLine("Activity: finish");
        }

        /// <summary>No prompt: every permission is already granted (see ContextCompat.CheckSelfPermission).</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }

        /// <summary>Nothing opens and no result comes back: prints the intent's action.</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.WriteLine($"StartActivityForResult: {intent?.Action} (request {requestCode})");
        }
    }
}
