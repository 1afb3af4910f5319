/*
 * Display modes a manifest can request; minimalUi stands for the string "minimal-ui".
 */
namespace QuaraNo.Cms.Manifest.Common
{
    /// <summary>
    /// https://www.w3.org/TR/appmanifest/#display-modes-in-manifest
    /// </summary>
    public enum ManifestDisplay
    {
        fullscreen,
        standalone,
        minimalUi,
        browser,
    }
}
