/*
 * Serializable list of seven platform targets, numbered 0 to 6 in declared order.
 */
using UnityEngine;

namespace ImaginationOverflow.UniversalDeepLinking
{
    [System.Serializable]
    public enum SupportedPlatforms
    {
        Android,
        iOS,
        UWP,
        Windows,
        OSX,
        Linux,
        tvOS
    }
}
