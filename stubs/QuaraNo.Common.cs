// Stand-in for the QuaraNo framework (QuaraNo.Common), which is not to be had: only the members
// that the manifest service calls.
using System.Globalization;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Common
{
    /// <summary>
    /// Where the host serves its public files from; thumbnails and other cached output go under
    /// PublicCachePath.
    /// </summary>
    public class ApplicationInfo
    {
        public ApplicationInfo(string publicPath)
        {
            PublicPath = publicPath;
        }

        public string PublicPath { get; }
        public string PublicCachePath => Path.Combine(PublicPath, "cache");
    }
}

namespace QuaraNo.Common.Caching
{
    /// <summary>
    /// Keeps one method's output; it is loaded again on first use, after ForceUpdate and once
    /// TimeoutSeconds have passed.
    /// </summary>
    public class CacheMethodOutput<T>
    {
        private T _value;
        private DateTime? _loaded;

        /// <summary>
        /// The fields whose change makes the output stale; held as given.
        /// </summary>
        public List<iEntityField> Dependencies { get; set; }
        public int TimeoutSeconds { get; set; }

        public T GetObject(Func<T> load)
        {
            if (_loaded == null || DateTime.UtcNow >= _loaded.Value.AddSeconds(TimeoutSeconds))
            {
                _value = load();
                _loaded = DateTime.UtcNow;
            }

            return _value;
        }

        public void ForceUpdate()
        {
            _loaded = null;
        }
    }
}

namespace QuaraNo.Common.ConvertExtensions
{
    public static class ConvertExtension
    {
        /// <summary>
        /// Converts a value to T; null, or a value that doesn't convert, gives default(T). Enums
        /// are parsed by name, ignoring case.
        /// </summary>
        public static T To<T>(this object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value == null)
            {
                return default;
            }

            if (type.IsEnum)
            {
                return Enum.TryParse(type, value.ToString(), true, out var result) && Enum.IsDefined(type, result) ? (T)result : default;
            }

            try
            {
                return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
            {
                return default;
            }
        }
    }
}

namespace QuaraNo.Common.Imaging
{
    public enum ThumbnailScaling
    {
        /// <summary>
        /// Scales the source to cover the whole thumbnail and crops the centre.
        /// </summary>
        ZOOM,
    }
}

namespace QuaraNo.Common.IO
{
    public static class PathHelpers
    {
        public static FileInfo FileInfo(params string[] parts)
        {
            return new FileInfo(Path.Combine(parts));
        }
    }
}

namespace QuaraNo.Common.Mimetypes
{
    public class FileType
    {
        public FileType(string mimetype)
        {
            Mimetype = mimetype;
        }

        public string Mimetype { get; }
    }

    public static class Image
    {
        public static readonly FileType Png = new FileType("image/png");
    }
}
