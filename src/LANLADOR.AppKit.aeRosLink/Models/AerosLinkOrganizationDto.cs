/*
 * Carries an organization's id, name and folder type as plain settable data.
 */
namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkOrganizationDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FolderType { get; set; }

    }
}
