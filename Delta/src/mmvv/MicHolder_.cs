/*
 * Pairs a numeric user_id with a string app_user_id as plain public fields.
 */
using System.Collections.Concurrent;
using UnityEngine;
using AOT;
using UnityEngine.Networking;
using static Mrs3;

namespace mmvv
{
    public class MicHolder_
    {
        public uint user_id;
        public string app_user_id;
    }

} //namespace mmvv
