/*
 * One entry of related_applications: a platform name and a url.
 */
using QuaraNo.Common.Mimetypes;


namespace QuaraNo.Cms.Manifest.Common
{
    public class ManifestRelatedApplications
    {
        public string platform { get; set; }
        public string url { get; set; }

        public ManifestRelatedApplications()
        {
        }
    }
}
