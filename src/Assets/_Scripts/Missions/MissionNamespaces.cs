// Namespaces that the mission files import but whose types are global in this code base: MissionInstance,
// MissionExtensions and StageExtensions import PT.Protocol.MetaGame for the meta stage types (StageSpreadSheet,
// MetaStage, MetaStageResults), MissionManager imports ZALVATIAAnalytics for ZALVATIAAnalyticsManager.
// These declarations only make the namespaces exist for those using lines.
namespace PT.Protocol.MetaGame
{
}

namespace ZALVATIAAnalytics
{
}
