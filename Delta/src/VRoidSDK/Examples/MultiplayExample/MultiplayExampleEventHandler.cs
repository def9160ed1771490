/*
 * Abstract Unity component that receives download-license, model-loaded and locale-change events;
 * subclasses supply the handling.
 */
using UnityEngine;

namespace VRoidSDK.Examples.MultiplayExample
{
	public abstract class MultiplayExampleEventHandler : MonoBehaviour
	{
		public abstract void OnDownloadLicenseLoaded(string downloadLicenseId);
		public abstract void OnModelLoaded(GameObject go);
		public abstract void OnLangChanged(Translator.Locales locale);
	}
}
