/*
 * Declares one method that sends a notification made of a title and a message.
 */
namespace LANLADOR.ConduitApp.Interfaces
{
    public interface INotificationService
    {
        void SendNotification(string Title, string Message);
    }
}
