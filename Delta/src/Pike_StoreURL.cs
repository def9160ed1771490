/*
 * Exposes a URL string, set in the Inspector, as a read-only property.
 */
using UnityEngine;

public class Pike_StoreURL : MonoBehaviour
{
    [SerializeField]
    private string URL_ = "";
    public string URL{ get { return URL_; } }
}
