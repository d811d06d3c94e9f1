// Stand-in for Android.Widget.Toast: prints "Toast: <text>" and keeps every shown text for the tests.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public sealed class Toast : Java.Lang.Object
    {
        private static readonly List<string> shown = new List<string>();
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        /// <summary>Every text shown so far, oldest first (a copy).</summary>
        public static IReadOnlyList<string> Shown
        {
            get
            {
                lock (shown)
                {
                    return shown.ToArray();
                }
            }
        }

        /// <summary>Forgets the texts shown so far.</summary>
        public static void ClearShown()
        {
            lock (shown)
            {
                shown.Clear();
            }
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            lock (shown)
            {
                shown.Add(text);
            }

            Console.WriteLine($"Toast: {text}");
        }
    }
}
