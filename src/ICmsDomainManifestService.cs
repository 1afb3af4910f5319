/*
 * Contract for reading, saving and serving per-domain manifests. GetManifestJson gives the
 * serialized manifest for the request's domain, or null when none is stored.
 */
using QuaraNo.Common.Caching;
using QuaraNo.Orm.Entities;


namespace QuaraNo.Cms.Manifest.Common
{

    public interface ICmsDomainManifestService
    {
        string GetManifestJson(CmsRequestContext requestContext);
        Dictionary<uint, ManifestModel> CacheManifest(CmsRequestContext requestContext);
        ManifestViewModel GetManifest(CmsRequestContext requestContext);
        ManifestViewModel GetManifest(CmsRequestContext requestContext, uint fkDomain);
        void SaveManifest(CmsRequestContext requestContext, ManifestViewModel model);
    }
}
