using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Settings of a world for the client. createActionList holds the objects carrying the
    /// object-create actions; a dynamically created object is named by its index in this list,
    /// so every client must build the same list.
    /// </summary>
    public class IW_WorldParameter : MonoBehaviour
    {
        //--------------------------------------------------------------
        public List<GameObject> createActionList = new List<GameObject>();
    }
}
