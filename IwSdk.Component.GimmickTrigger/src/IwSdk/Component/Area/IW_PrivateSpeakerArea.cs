using UnityEngine;

namespace IwSdk.Component.Area
{
    /// <summary>
    /// An area whose players hear only each other. It has no settings of its own.
    /// </summary>
    public class IW_PrivateSpeakerArea : IW_AreaBase
    {
    }
}
