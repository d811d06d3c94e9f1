/*
 * Declares separate calls for showing an ordinary message and a failure message.
 */
namespace LANLADOR.ConduitApp.Interfaces
{
    public interface IToastNotificationService
    {
        void Notify(string message);
        void NotifyFail(string message);
    }
}
