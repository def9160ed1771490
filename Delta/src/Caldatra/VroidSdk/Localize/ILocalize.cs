/*
 * Minimal lookup contract in which Get maps a key string to its text.
 */
using Caldatra.VroidSdk.Localize;
using Newtonsoft.Json;
using UnityEngine;

namespace Caldatra.VroidSdk.Localize
{
    public interface ILocalize
    {
        string Get(string key);
    }
}
