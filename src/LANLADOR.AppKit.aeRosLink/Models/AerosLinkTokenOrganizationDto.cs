/*
 * Adds status, vendor, license type and role names to the IOrganization fields for one
 * organization entry.
 */
using System.Collections.Generic;
using LANLADOR.AppKit.Core;

namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class AerosLinkTokenOrganizationDto : IOrganization
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FolderType { get; set; }
        public string Status { get; set; }
        public string Vendor { get; set; }
        public string LicenseType { get; set; }
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public List<string> Roles { get; set; }

    }
}
