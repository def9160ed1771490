using UnityEngine;

/// <summary>
/// Audio route of iOS devices: while the microphone records, iOS plays through the receiver
/// unless the route is forced to the loudspeaker. Other platforms have no such route, so there
/// is nothing to force, and only iOS devices are told to prefer earphones.
/// </summary>
public static class iPhoneSpeaker
{
    public static bool IsSupportedDevice
    {
        get { return Application.platform != RuntimePlatform.IPhonePlayer; }
    }

    public static void ForceToSpeaker()
    {
    }
}
