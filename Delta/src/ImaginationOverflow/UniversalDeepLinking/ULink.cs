#if UNITY_IOS || UNITY_TVOS
using AOT;
#endif
using UnityEngine;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void UniversalLinkCallback(string link);
}
