/*
 * Extends IBrowserControllable with one callback, OnRegisterCode, that receives a code string as
 * its only argument.
 */
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.Localize;
using Caldatra.VroidSdk.Oauth;
using UnityEngine;
using UnityEngine.UI;
using UniRx;


namespace Caldatra.VroidSdk.Browser
{
    public interface IManualCodeRegistrable: IBrowserControllable
    {
        void OnRegisterCode(string code);
    }
}
