/*
 * Declares a trigger cluster subtype that adds no members to its base class.
 */
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_None : IW_GimmickTriggerCluster
    {
    }
}
