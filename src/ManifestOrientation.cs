/*
 * Orientation values. The string enum converter makes Json.NET write them as "portrait" or
 * "landscape" rather than 0 or 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuaraNo.Cms.Manifest.Common
{
    /// <summary>
    /// https://www.w3.org/TR/appmanifest/#dfn-orientation-member
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ManifestOrientation
    {
        portrait,
        landscape,
    }
}
