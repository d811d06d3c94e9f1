/*
 * Minimal organization contract with a settable identifier and name.
 */
namespace LANLADOR.AppKit.Core
{
    public interface IOrganization
    {
        string Id { get; set; }
        string Name { get; set; }
    }
}
