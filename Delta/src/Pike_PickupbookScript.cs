/*
 * Loads a cover texture for each child mesh once a string id becomes available from an
 * IW_ValueCheckFlagStore on the same object. Downloads go through a static helper that polls a
 * UnityWebRequest asynchronously. The helper keeps a small shared cache of recent textures keyed
 * by id.
 */
using System.Collections.Generic;
using IwSdk.Component;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;
using UnityEngine.Networking;

public class Pike_PickupBookScript : IW_DynamicCreateObjectBase
{
    public string id = string.Empty;


    void Start()
    {

    }

    void Update()
    {
        // Once the id field is non-empty, Update returns at once. The cover load below therefore
        // runs only on the frame the id is first taken from the flag store.
        if (id != string.Empty) return;

        if (TryGetComponent<IW_ValueCheckFlagStore>(out var flagStore))
        {

            // This local id shadows the field, so the field is assigned explicitly with this.id.
            if (flagStore.GetString(out var id))
            {

                if (!string.IsNullOrEmpty(id))
                {
                    Debug.Log("IMAGE ID:" + id);
                    this.id = id;
                }
            }
        }

        if (id != string.Empty)
        {
            foreach (Transform child in this.transform)
            {

                if (child == null)
                    continue;

                var mr = child.GetComponent<MeshRenderer>();

                if (mr != null)
                {
                    // A separate request is made for each child that has a MeshRenderer. A null
                    // texture is ignored, so a failed load leaves the existing material untouched.
                    GetCoverImage(id, (texture) =>
                    {
                        if (texture != null)
                        {
                            mr.material.mainTexture = texture;
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// These two lists run in parallel: an index in cache_id points to the texture at the same
    /// index in cache_tex.
    /// </summary>
    static List<string> cache_id = new List<string>();
    static List<Texture2D> cache_tex = new List<Texture2D>();

    /// <summary>
    /// Being async void, this returns to its caller at the first await. The callback runs later,
    /// and on an HTTP error, a network error or undecodable data it is never invoked.
    /// </summary>
    public static async void GetCoverImage(string id, System.Action<Texture2D> callback)
    {
        if (string.IsNullOrEmpty(id)) { return; }

        // Null characters are stripped from both ends, so an id padded with them maps to the same
        // cache key and URL.
        id = id.Trim('\0');

        if (cache_id.Contains(id))
        {
            callback(cache_tex[cache_id.IndexOf(id)]);
            return;
        }

        var url = Delta.Network.WebRequest.WebRequestManager.GetResourceURL() + "thumbnail/download/15/" + id;

        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            webRequest.SendWebRequest();

            while (!webRequest.isDone)
            {
                // Polls about every 17 ms until the request completes.
                await System.Threading.Tasks.Task.Delay(17);
            }

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                return;
            }

            Debug.Log("LOAD SUCESS:" + url);

            byte[] data = webRequest.downloadHandler.data;
            // The 2x2 size is only an initial value, because LoadImage replaces it with the
            // decoded image's size.
            Texture2D tex = new Texture2D(2, 2);
            if (!tex.LoadImage(data))
            {
                Destroy(tex);
                return;
            }

            callback(tex);

            cache_id.Add(id);
            cache_tex.Add(tex);

            // The cache holds at most 10 entries. Adding an 11th removes the oldest pair at index
            // 0.
            if (cache_id.Count > 10)
            {
                cache_id.RemoveAt(0);
                cache_tex.RemoveAt(0);
            }
        }
    }
}
