/*
 * Acts as the voice component reached through IWClient.Voice, but every channel, map and send
 * method has an empty body, so the calls from ClientReceiver change nothing. MicVolume always
 * reads 0, and MicSensitive only stores and returns a threshold.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Newtonsoft.Json;
using iw;
using iw_voice;
using Newtonsoft.Json.Serialization;

public class IWClientVoice : Mrs
{
    public const ushort MRS_OPTION = 6;

    private int talkingThreshold_;
    /// <summary>
    /// No code here assigns SendType, so it keeps its default, C_WORLD.
    /// </summary>
    public ClientReceiver.ChannelType SendType { get; private set; }
    public bool needReset = false;

    private bool isJoinedChanel = false;

    private void Awake()
    { }

    private void Update()
    { }

    private void OnDestroy()
    { }

    public float MicVolume
    {
        get
        {
            return 0;
        }
    }


    public int MicSensitive
    {
        get
        {
            return talkingThreshold_;
        }
        set
        {
            talkingThreshold_ = value;
        }
    }


    public void GuildChannel(ushort addr_port)
    { }

    public void WorldChannel(ushort[] list)
    { }

    public void MapUpdate(byte[] ftsv_index)
    { }

    public void ChannelEnd(ClientReceiver.ChannelType type)
    { }

    public void PersonalChannel(ushort addr_port)
    { }

    public void SendUserBroadcast(byte broadcast)
    { }

    public void SendUserPriority(ulong user_id, byte priority)
    { }
}
