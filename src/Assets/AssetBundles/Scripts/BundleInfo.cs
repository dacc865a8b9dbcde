// The asset-bundle build info namespace that MenuControllerAssets and MenuControllerScenes import; nothing in it is used by the scripts.
namespace BundleInfo
{
}
