/*
 * Outcome of a WebDAV upload that PutFile copies from the library response. ToString formats all
 * three fields for logging.
 */
namespace LANLADOR.AppKit.aeRosLink.Models
{
    public class WebDavResult
    {
        public string Description { get; set; }

        public bool IsSuccessful { get; set; }

        public int StatusCode { get; set; }

        public override string ToString()
        {
            return $"{{ WebDavResult:: IsSuccessful: {IsSuccessful}, StatusCode: {StatusCode}, Description: {Description} }}";
        }
    }
}
