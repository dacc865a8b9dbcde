// RemoteUIContentRef imports ZALVATIA.Collections; the game's collection helpers (CollectionExtensionMethods) are global,
// so this declaration only makes the namespace exist for that using line.
namespace ZALVATIA.Collections
{
}
