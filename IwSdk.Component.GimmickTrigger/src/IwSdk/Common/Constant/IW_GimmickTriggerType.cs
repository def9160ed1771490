namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Event that sets off a gimmick trigger cluster; None marks a cluster fired only by its owner
    /// (a schedule element, a value element).
    /// </summary>
    public enum IW_GimmickTriggerType
    {
        None,
        Start,
        INTERACT,
        PickUp,
        OnGrabbed,
        OnReleased,
        ON_ENABLE,
        GIMMICK_TRIGGER_TYPE_KEY_DOWN,
        GIMMICK_TRIGGER_TYPE_KEY_UP,
        COLLISION_ENTER,
        COLLISION_EXIT,
        IW_GIMMICK_TRIGGER_LEAVE,
        OnTimer,
        EventArrived,
    }
}
