/*
 * Editable form of a domain's manifest, as read by GetManifest and passed to SaveManifest.
 * Required marks the fields that data-annotation validation demands. display is the enum here, and
 * icons are absent because they are generated.
 */
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Entities;


namespace QuaraNo.Cms.Manifest.Common
{
    public class ManifestViewModel
    {
        /// <summary>
        /// Nullable so that a missing domain can be detected; SaveManifest throws when it is null.
        /// </summary>
        [Required]
        public uint? FkDomain { get; set; }
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#id-member
        /// </summary>
        [Required]
        public string id { get; set; }
        [Required]
        public string name { get; set; }
        public string short_name { get; set; }

        [Required]
        public string start_url { get; set; }
        [Required]
        public string scope { get; set; }
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#display-modes-in-manifest
        /// </summary>
        public ManifestDisplay? display { get; set; }
        public string theme_color { get; set; }
        public string background_color { get; set; }
        /// <summary>
        /// https://www.w3.org/TR/appmanifest/#dfn-orientation-member
        /// </summary>
        public ManifestOrientation? orientation { get; set; }
        public string description { get; set; }
        public ManifestViewModel()
        {
        }
    }
}
