// TimelineThread imports ZALVATIA.Utilities; the helpers it uses (WeakValueDictionary, DelegateSupport) are in
// ZALVATIA itself, so this declaration only makes the namespace exist for that using line.
namespace ZALVATIA.Utilities
{
}
