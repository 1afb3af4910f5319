/*
 * One entry of a manifest's icons array: src, sizes such as "48x48", and a mimetype.
 */
using QuaraNo.Common.Mimetypes;


namespace QuaraNo.Cms.Manifest.Common
{
    public class ManifestIcons
    {
        public string src { get; set; }
        public string sizes { get; set; }
        public string type { get; set; }

        public ManifestIcons()
        {
        }
    }
}
