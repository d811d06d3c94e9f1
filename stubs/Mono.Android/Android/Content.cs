// Stand-in for Android.Content (Context, Intent, IntentFilter, BroadcastReceiver) and Android.Content.PM.Permission: system services, activity starts and broadcasts delivered on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's view of the system: services, receivers, activity starts.</summary>
    public abstract class Context : Java.Lang.Object
    {
        /// <summary>Name of the Bluetooth system service (a BluetoothManager).</summary>
        public const string BluetoothService = "bluetooth";

        /// <summary>The named system service; only "bluetooth" exists here, anything else gives null.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            return name == BluetoothService ? Bluetooth.BluetoothManager.Instance : null;
        }

        /// <summary>From now on the receiver gets, on the main thread, every broadcast whose action the filter lists.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(this, receiver, filter);
            return null;
        }

        /// <summary>Stops all deliveries to the receiver (ArgumentException if it was not registered).</summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            Broadcasts.Unregister(receiver);
        }

        /// <summary>Nothing opens here: prints the intent's action.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine($"StartActivity: {intent?.Action}");
        }
    }

    /// <summary>An action with extras.</summary>
    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public Intent PutExtra(string name, int value)
        {
            lock (extras)
            {
                extras[name] = value;
            }

            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            lock (extras)
            {
                extras[name] = value;
            }

            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            lock (extras)
            {
                return extras.TryGetValue(name, out object value) && value is int i ? i : defaultValue;
            }
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            lock (extras)
            {
                return extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
            }
        }
    }

    /// <summary>The actions a receiver wants.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public void AddAction(string action)
        {
            lock (actions)
            {
                if (!actions.Contains(action))
                {
                    actions.Add(action);
                }
            }
        }

        internal bool MatchAction(string action)
        {
            lock (actions)
            {
                return action != null && actions.Contains(action);
            }
        }
    }

    /// <summary>Gets the broadcasts it was registered for.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>The registered receivers of the process; sends each broadcast to them on the main thread.</summary>
    internal static class Broadcasts
    {
        private static readonly List<Registration> Registrations = new List<Registration>();

        public static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver == null || filter == null)
            {
                throw new ArgumentNullException(receiver == null ? nameof(receiver) : nameof(filter));
            }

            lock (Registrations)
            {
                Registrations.Add(new Registration(context, receiver, filter));
            }
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (Registrations)
            {
                if (Registrations.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>Queues the broadcast on the main thread after the work already there.</summary>
        public static void Send(Intent intent, long delayMillis = 0)
        {
            new Handler(Looper.MainLooper).PostDelayed(() => Deliver(intent), delayMillis);
        }

        /// <summary>Runs work on the main thread, in order with the broadcasts.</summary>
        public static void Post(Action action, long delayMillis = 0)
        {
            new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);
        }

        /// <summary>Calls OnReceive of every matching receiver; must run on the main thread.</summary>
        public static void Deliver(Intent intent)
        {
            Registration[] targets;
            lock (Registrations)
            {
                targets = Registrations.Where(r => r.Filter.MatchAction(intent.Action)).ToArray();
            }

            foreach (Registration target in targets)
            {
                try
                {
                    target.Receiver.OnReceive(target.Context, intent);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Broadcast: {target.Receiver.GetType().Name}.OnReceive({intent.Action}) threw: {e}");
                }
            }
        }

        private sealed class Registration
        {
            public Registration(Context context, BroadcastReceiver receiver, IntentFilter filter)
            {
                Context = context;
                Receiver = receiver;
                Filter = filter;
            }

            public Context Context { get; }
            public BroadcastReceiver Receiver { get; }
            public IntentFilter Filter { get; }
        }
    }
}

namespace Android.Content.PM
{
    /// <summary>Result of a permission check; every permission is granted on this phone.</summary>
    public enum Permission
    {
        Granted = 0
    }
}
