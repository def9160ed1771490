// Part of the plain engine stand-in (assembly UnityEngine): the engine's AudioListener, the ears of
// the scene. Nothing is heard; it is a plain component.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}
