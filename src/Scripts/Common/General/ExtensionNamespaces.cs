// Namespaces that some scripts import for extension methods; the game's extension methods themselves are global
// (Helper for the Unity types, CollectionExtensionMethods for .NET collections), so these stay empty.
namespace ExtensionMethods
{
}

namespace ZALVATIA.Extension
{
}
