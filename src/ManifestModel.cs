/*
 * The manifest as stored in the key-value store and serialized to JSON for clients. Property names
 * match the manifest member names directly. display holds the manifest string, such as
 * "minimal-ui", not an enum, and icons are filled only when the manifest is served.
 */
using QuaraNo.Common.Mimetypes;


namespace QuaraNo.Cms.Manifest.Common
{
    /// <summary>
    /// https://developer.mozilla.org/en-US/docs/Web/Manifest/
    /// https://www.w3.org/TR/appmanifest/#anatomy
    /// </summary>
    public class ManifestModel
    {
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#id-member
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string short_name { get; set; }

        public string start_url { get; set; }
        public string scope { get; set; }
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#display-modes-in-manifest
        /// </summary>
        public string display { get; set; }
        public string theme_color { get; set; }
        public string background_color { get; set; }
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#dfn-orientation-member
        /// </summary>
        public ManifestOrientation? orientation { get; set; }
        public string description { get; set; }

        public List<ManifestIcons> icons { get; set; }
        /// <summary>
        /// SaveManifest never sets this, so each save carries over the stored value.
        /// </summary>
        public List<ManifestRelatedApplications> related_applications { get; set; }
        public ManifestModel()
        {
        }
    }
}
