using System;
using System.Collections.Generic;
using LANLADOR.ConduitApp.Interfaces;

namespace LANLADOR.ConduitApp.Droid.Services
{
    /// <summary>
    /// System notifications: with no notification shade here, each is printed and kept in Sent.
    /// </summary>
    public class NotificationService : INotificationService
    {
        public static List<string> Sent { get; } = new List<string>();

        public void SendNotification(string Title, string Message)
        {
            Sent.Add($"{Title}: {Message}");
            Console.WriteLine($"Notification: {Title}: {Message}");
        }
    }
}
