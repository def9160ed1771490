/*
 * Declares a handler delegate that receives a LinkActivation and returns nothing.
 */
using UnityEngine;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);
}
