/*
 * Plain IOrganization holder for an organization's id, name and folder type, filled through object
 * initializers.
 */
using LANLADOR.AppKit.Core;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkOrganization : IOrganization
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FolderType { get; set; }
        public AerosLinkOrganization() { }
    }
}
