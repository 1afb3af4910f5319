/*
 * Describes one icon to generate: its file type and its width X by height Y in pixels, as listed
 * in the service's IconShapes. The constructor leaves Size at its default.
 */
using QuaraNo.Common.Mimetypes;


namespace QuaraNo.Cms.Manifest.Common
{
    public class ManifestIcon
    {
        public ManifestIcon()
        {
        }

        public ManifestIcon(FileType fileType, int x, int y)
        {
            FileType = fileType;
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public IconSize Size { get; set; }
        public FileType FileType { get; set; }
        public enum IconSize
        {
            Dimensions,
            Any
        }
    }
}
