// Stand-in for the QuaraNo framework (QuaraNo.Cms), which is not to be had: the request context,
// the key-value store, the domain icons and thumbnails, with only the members that the manifest
// service calls.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using QuaraNo.Cms.Entities;
using QuaraNo.Common;
using QuaraNo.Common.Imaging;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using SkiaSharp;

namespace QuaraNo.Cms.Entities
{
    /// <summary>
    /// One row of the key-value store: a domain's value under a label.
    /// </summary>
    public class StorageEntity
    {
        public uint? FkDomain { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public DateTime DateModified { get; set; }
    }

    public static class StorageFields
    {
        public static readonly EntityField Label = new EntityField(nameof(StorageEntity.Label));
    }

    public class DomainEntity
    {
        public uint Id { get; set; }
    }

    public static class DomainFields
    {
        public static readonly EntityField DateModified = new EntityField("DateModified");
    }
}

namespace QuaraNo.Cms
{
    /// <summary>
    /// What the host knows of the request being served.
    /// </summary>
    public class CmsRequestContext
    {
        private readonly HttpContext _httpContext;
        private readonly ApplicationInfo _applicationInfo;

        public CmsRequestContext(HttpContext httpContext, DomainEntity domain, ApplicationInfo applicationInfo)
        {
            _httpContext = httpContext;
            Domain = domain;
            _applicationInfo = applicationInfo;
        }

        public DomainEntity Domain { get; }

        public IUrlHelper UrlHelper()
        {
            return new UrlHelper(new ActionContext(_httpContext, new RouteData(), new ActionDescriptor()));
        }

        public ApplicationInfo ApplicationInfo()
        {
            return _applicationInfo;
        }
    }

    /// <summary>
    /// Keeps values as JSON in StorageEntity rows, one value per domain and label.
    /// </summary>
    public class CmsKeyValueStoreHelper
    {
        /// <summary>
        /// The newest row of that domain and label, read as JSON; default(T) when there is none.
        /// </summary>
        public virtual T Deserialize<T>(EntityHelper helper, uint fkDomain, string label)
        {
            var row = Newest(helper, fkDomain, label);
            return row?.Value == null ? default : JsonConvert.DeserializeObject<T>(row.Value);
        }

        /// <summary>
        /// Writes the value as JSON into the newest row of that domain and label, or a new row.
        /// </summary>
        public virtual void SetSerialized(EntityHelper helper, uint fkDomain, string label, object value)
        {
            var row = Newest(helper, fkDomain, label);
            if (row == null)
            {
                row = new StorageEntity { FkDomain = fkDomain, Label = label };
                helper.Insert(row);
            }

            row.Value = JsonConvert.SerializeObject(value);
            row.DateModified = DateTime.Now;
        }

        private static StorageEntity Newest(EntityHelper helper, uint fkDomain, string label)
        {
            return helper.FetchCollection<StorageEntity>(StorageFields.Label == label)
                .Where(row => row.FkDomain == fkDomain)
                .OrderByDescending(row => row.DateModified)
                .FirstOrDefault();
        }
    }
}

namespace QuaraNo.Cms.Domain
{
    public class DomainIcons
    {
        public FileInfo IconFile { get; set; }
    }

    /// <summary>
    /// A domain's icon file is "&lt;domain id&gt;.png" in the icons folder.
    /// </summary>
    public class CmsDomainIconService
    {
        private readonly string _iconsFolder;

        public CmsDomainIconService(string iconsFolder)
        {
            _iconsFolder = iconsFolder;
        }

        public virtual DomainIcons GetIconsForDomainFromCache(CmsRequestContext requestContext, uint fkDomain)
        {
            return new DomainIcons { IconFile = new FileInfo(Path.Combine(_iconsFolder, $"{fkDomain}.png")) };
        }
    }
}

namespace QuaraNo.Cms.Media
{
    public class MediaHelper
    {
        private readonly ApplicationInfo _applicationInfo;

        public MediaHelper(ApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Writes a width x height thumbnail of the source under the public cache folder and
        /// returns its app-relative path ("~/...").
        /// </summary>
        public virtual string CreateThumbnail(FileInfo source, FileType fileType, ThumbnailScaling scaling, int width, int height)
        {
            var extension = fileType.Mimetype.Split('/')[1];
            var file = new FileInfo(Path.Combine(_applicationInfo.PublicCachePath, "thumbnails", $"{Path.GetFileNameWithoutExtension(source.Name)}_{width}x{height}.{extension}"));
            file.Directory.Create();

            using var bitmap = SKBitmap.Decode(source.FullName);
            using var image = SKImage.FromBitmap(bitmap);
            // ZOOM: the source covers the whole thumbnail and its centre is kept.
            var scale = Math.Max((float)width / bitmap.Width, (float)height / bitmap.Height);
            var scaledWidth = bitmap.Width * scale;
            var scaledHeight = bitmap.Height * scale;
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            surface.Canvas.DrawImage(image, SKRect.Create((width - scaledWidth) / 2, (height - scaledHeight) / 2, scaledWidth, scaledHeight), new SKSamplingOptions(SKCubicResampler.Mitchell));
            using var data = surface.Snapshot().Encode(Enum.Parse<SKEncodedImageFormat>(extension, true), 90);
            using (var stream = file.Create())
            {
                data.SaveTo(stream);
            }

            return "~/" + Path.GetRelativePath(_applicationInfo.PublicPath, file.FullName).Replace('\\', '/');
        }
    }
}
