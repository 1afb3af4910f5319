/*
 * Stores and serves a web app manifest for each domain. SaveManifest turns an edited
 * ManifestViewModel into a ManifestModel and writes it into the key-value store for that domain
 * under ManifestKey, and GetManifest reads it back into a view model. GetManifestJson serves the
 * current domain's manifest from the cached per-domain dictionary built by CacheManifest. It adds
 * PNG icons made from the domain icon in each size in IconShapes. The display mode is an enum in
 * the view model and a manifest string in storage; ManifestDisplayString and the parsing in
 * GetManifest convert between the two.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaraNo.Common;
using QuaraNo.Common.Caching;
using QuaraNo.Common.ConvertExtensions;
using QuaraNo.Common.Imaging;
using QuaraNo.Common.IO;
using QuaraNo.Common.Mimetypes;
using QuaraNo.Cms.Domain;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Media;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Manifest.Common
{
    public class CmsDomainManifestService : ICmsDomainManifestService
    {
        public readonly CmsKeyValueStoreHelper KeyValueStoreHelper;
        public readonly MediaHelper MediaHelper;
        public readonly ILogger Logger;
        /// <summary>
        /// Label that every domain's manifest is stored under. The constructor sets it to the full
        /// type name of ManifestModel, which lets CacheManifest find all domains' records with one
        /// query.
        /// </summary>
        public readonly string ManifestKey;
        public readonly CmsDomainIconService DomainIconService;

        /// <summary>
        /// Caches the dictionary built by CacheManifest for up to 86,400 seconds (60 × 60 × 24, one
        /// day), with domain DateModified as a dependency. SaveManifest forces an update after each
        /// write.
        /// </summary>
        protected CacheMethodOutput<Dictionary<uint, ManifestModel>> _cacheManifest = new CacheMethodOutput<Dictionary<uint, ManifestModel>>()
        {
            Dependencies = new List<iEntityField>() { DomainFields.DateModified },
            TimeoutSeconds = 60 * 60 * 24
        };

        /// <summary>
        /// Ten square PNG sizes from 48 to 512 pixels. CreateIcons makes one thumbnail per entry,
        /// so adding an entry adds an icon to the generated list.
        /// </summary>
        public readonly List<ManifestIcon> IconShapes = new List<ManifestIcon>()
        {
            new ManifestIcon(Image.Png , 48, 48),
            new ManifestIcon(Image.Png , 72, 72),
            new ManifestIcon(Image.Png , 96, 96),
            new ManifestIcon(Image.Png , 128, 128),
            new ManifestIcon(Image.Png , 144, 144),
            new ManifestIcon(Image.Png , 152, 152),
            new ManifestIcon(Image.Png , 168, 168),
            new ManifestIcon(Image.Png , 192, 192),
            new ManifestIcon(Image.Png , 384, 384),
            new ManifestIcon(Image.Png , 512, 512),
        };

        /// <summary>
        /// Display strings as written to storage and served. ManifestDisplayString maps the enum
        /// onto them, and GetManifest parses them back.
        /// </summary>
        public const string ManifestDisplayBrowser = "browser";
        public const string ManifestDisplayFullscreen = "fullscreen";
        public const string ManifestDisplayStandalone = "standalone";
        public const string ManifestDisplayMinimalUi = "minimal-ui";

        public CmsDomainManifestService(CmsKeyValueStoreHelper keyValueStoreHelper, MediaHelper mediaHelper, ILogger<CmsDomainManifestService> logger, CmsDomainIconService domainIconService)
        {
            ManifestKey = typeof(ManifestModel).ToString();
            KeyValueStoreHelper = keyValueStoreHelper;
            MediaHelper = mediaHelper;
            Logger = logger;
            DomainIconService = domainIconService;
        }

        /// <summary>
        /// Looks up a Manifest configuration using the current site's domain.
        /// </summary>
        public virtual ManifestViewModel GetManifest(CmsRequestContext requestContext)
        {
            return GetManifest(requestContext, requestContext.Domain.Id);
        }

        /// <summary>
        /// Looks up a Manifest configuration using the provided domain id.
        /// </summary>
        public virtual ManifestViewModel GetManifest(CmsRequestContext requestContext, uint fkDomain)
        {
            using EntityHelper helper = EntityHelper.Create();
            var urlHelper = requestContext.UrlHelper();

            var rawValue = KeyValueStoreHelper.Deserialize<ManifestModel>(helper, fkDomain, ManifestKey);

            // No manifest stored for this domain, so the caller gets null rather than an empty
            // model.
            if(rawValue == null)
            {
                return null;
            }

            var iconFile = GetDomainIconPath(requestContext, requestContext.Domain.Id);



            // Copies the stored fields one by one; icons are not part of the view model. For
            // display, the hyphenated form is replaced before parsing, so "minimal-ui" becomes
            // "minimalUi" and then ManifestDisplay.minimalUi, while "standalone" parses unchanged
            // and a null display stays null.
            var model = new ManifestViewModel
            {
                FkDomain = fkDomain,
                id = rawValue.id,
                name = rawValue.name,
                short_name = rawValue.short_name,
                start_url = rawValue.start_url,
                scope = rawValue.scope,
                display = rawValue.display?.Replace(ManifestDisplayMinimalUi, nameof(ManifestDisplay.minimalUi)).To<ManifestDisplay?>(),
                theme_color = rawValue.theme_color,
                background_color = rawValue.background_color,
                orientation = rawValue.orientation,
                description = rawValue.description
            };

            return model;
        }

        /// <summary>
        /// The segments are the application's public cache path, then manifest, the domain id and
        /// icon.png; for example, domain 7 gives manifest/7/icon.png under that path.
        /// </summary>
        protected virtual FileInfo GetDomainIconPath(CmsRequestContext requestContext, uint fkDomain)
        {
            return PathHelpers.FileInfo(requestContext.ApplicationInfo().PublicCachePath, "manifest", fkDomain.ToString(), "icon.png");
        }

        /// <summary>
        /// Saves a Manifest configuration using the model's domain id.
        /// </summary>
        public virtual void SaveManifest(CmsRequestContext requestContext, ManifestViewModel model)
        {

            // Without a model or a domain id there is nowhere to store it, so this throws before
            // the store is touched.
            if(model?.FkDomain == null)
            {
                throw new NullReferenceException();
            }

            var fkDomain = model.FkDomain.Value;

            var iconFile = GetDomainIconPath(requestContext, fkDomain);

            var urlHelper = requestContext.UrlHelper();

            using EntityHelper helper = EntityHelper.Create();

            // Starts from the stored record if there is one, so fields not copied below, such as
            // related_applications, keep their stored values.
            var rawValue = KeyValueStoreHelper.Deserialize<ManifestModel>(helper, fkDomain, ManifestKey) ?? new ManifestModel();

            rawValue.id = model.id;
            rawValue.name = model.name;
            rawValue.short_name = model.short_name;
            // A null start_url or scope is stored as "/".
            rawValue.start_url = model.start_url ?? "/";
            rawValue.scope = model.scope ?? "/";
            rawValue.display = ManifestDisplayString(model.display);
            rawValue.theme_color = model.theme_color;
            rawValue.background_color = model.background_color;
            rawValue.orientation = model.orientation;
            rawValue.description = model.description;
            // Icons are never stored; they are generated when the manifest is served.
            rawValue.icons = null;

            // After writing, asks the cache to update so that served manifests do not wait out the
            // day-long timeout.
            KeyValueStoreHelper.SetSerialized(helper, fkDomain, ManifestKey, rawValue);
            _cacheManifest.ForceUpdate();
        }

        /// <summary>
        /// For each entry in IconShapes, makes one zoom-scaled thumbnail of sourceFile. For the 48
        /// by 48 shape the entry gets sizes "48x48" and the PNG file type's mimetype. src is the
        /// thumbnail passed through urlHelper.Content.
        /// </summary>
        public virtual List<ManifestIcons> CreateIcons(IUrlHelper urlHelper, FileInfo sourceFile)
        {
            return IconShapes.Select(shape =>
            {
                var iconFile = MediaHelper.CreateThumbnail(sourceFile, shape.FileType, ThumbnailScaling.ZOOM, shape.X, shape.Y);

                return new ManifestIcons()
                {
                    src = urlHelper.Content(iconFile),
                    sizes = $"{shape.X}x{shape.Y}",
                    type = shape.FileType?.Mimetype,
                };
            }).ToList();
        }

        /// <summary>
        /// Returns a Manifest entity for each domain.
        /// </summary>
        public virtual Dictionary<uint, ManifestModel> CacheManifest(CmsRequestContext requestContext)
        {
            // Builds one dictionary from domain id to stored manifest for all domains. It runs
            // inside the cache, so the store is queried only when the cache has no current value.
            return _cacheManifest.GetObject(() =>
            {
                using EntityHelper helper = EntityHelper.Create();

                var result = helper.FetchCollection<StorageEntity>(StorageFields.Label == ManifestKey);

                // Rows without a domain are skipped. When a domain has several rows under the key,
                // the one with the latest DateModified wins. If the winner has a null Value, the
                // domain is left out.
                return result.Where(c => c.FkDomain.HasValue).GroupBy(c => c.FkDomain).Select(c =>
                {
                    return c.OrderByDescending(o => o.DateModified).First();

                }).Where(c => c?.Value != null).ToDictionary(c => c.FkDomain.Value, c =>
                {
                    var val = JsonConvert.DeserializeObject<ManifestModel>(c.Value);
                    // Stored icons are cleared, so icons come from the domain icon the first time
                    // each cached manifest is served.
                    val.icons = null;
                    return val;
                });
            });
        }

        public virtual string GetManifestJson(CmsRequestContext requestContext)
        {
            var fkDomain = requestContext.Domain.Id;

            var domainManifests = CacheManifest(requestContext);

            // A domain with no stored manifest gets null, as GetManifest gives.
            var manifest = domainManifests.GetValueOrDefault(fkDomain);

            if(manifest == null)
            {
                return null;
            }

            // Sets icons on the cached object itself. Later requests reuse that list until the
            // cache rebuilds the dictionary, and an empty list counts as set.
            manifest.icons ??= GetDomainIcons(requestContext, manifest);

            return JsonConvert.SerializeObject(manifest);
        }

        public virtual List<ManifestIcons> GetDomainIcons(CmsRequestContext requestContext, ManifestModel manifest)
        {
            var fkDomain = requestContext.Domain.Id;

            var icon = DomainIconService.GetIconsForDomainFromCache(requestContext, fkDomain);
            // If the domain has no icon, or its file is not on disk, the manifest gets an empty
            // icon list.
            if (icon?.IconFile?.Exists ?? false)
            {
                return CreateIcons(requestContext.UrlHelper(), icon.IconFile);
            }

            return new List<ManifestIcons>();
        }

        /// <summary>
        /// Browser, null and any value outside the four members all give "browser".
        /// </summary>
        public virtual string ManifestDisplayString(ManifestDisplay? display)
        {
            switch (display)
            {
                case ManifestDisplay.fullscreen:
                    return ManifestDisplayFullscreen;
                case ManifestDisplay.standalone:
                    return ManifestDisplayStandalone;
                case ManifestDisplay.minimalUi:
                    return ManifestDisplayMinimalUi;
                case ManifestDisplay.browser:
                case null:
                default:
                    return ManifestDisplayBrowser;
            }
        }
    }
}
