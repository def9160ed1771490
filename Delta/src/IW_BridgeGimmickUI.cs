/*
 * Creates a gimmick's operation panel from a Resources prefab chosen by its GimmickUI type and
 * binds it to that gimmick. CreateWorldGimmickUI calls CreateGimmickUI, which loads the prefab and
 * instantiates it under the parent, then calls Init, which stores the base UI and calls the
 * virtual Setup that subclasses override. Only the OBS type has a prefab path, so every other type
 * yields null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component;
using IwSdk.Common.Constant;
using UnityEngine.Video;

public class IW_BridgeGimmickUI : MonoBehaviour
{
    protected IW_BaseGimmickUI baseGimmickUI_ = null;

    public IW_BaseGimmickUI GimmickBaseUI { get { return baseGimmickUI_; } set { baseGimmickUI_ = value; } }
    /// <summary>
    /// Reports Unknown while no base UI is bound.
    /// </summary>
    public GimmickUI TypeUI { get { return baseGimmickUI_ != null ? baseGimmickUI_.uiGimmickType_ : GimmickUI.Unknown; } }

    public static GameObject CreateWorldGimmickUI(GameObject parent, IW_BaseGimmickUI gmkUI)
    {
        GameObject obj = null;

        if (gmkUI != null)
        {
            var gmk = CreateGimmickUI(parent, gmkUI.uiGimmickType_);

            if (gmk != null)
            {
                gmk.Init(gmkUI);
                obj = gmk.gameObject;
            }
        }
        
        return obj;
    }

    /// <summary>
    /// For OBS the instance's IW_BridgeGimmickUI is returned; if the prefab lacks that component,
    /// the instance stays under the parent while null is returned.
    /// </summary>
    private static IW_BridgeGimmickUI CreateGimmickUI(GameObject obj, GimmickUI type)
    {
        if (obj == null)
        {
            return null;
        }

        var path = GetCreatePathUI(type);

        // An empty path means the type has no panel.
        if (path.Length < 1)
        {
            return null;
        }

        var gmkObj = Resources.Load(path) as GameObject;
        IW_BridgeGimmickUI gmk = null;
        GameObject getObj = null;

        if (gmkObj != null)
        {
            getObj = Instantiate(gmkObj, obj.transform);

            if (type == GimmickUI.OBS)
            {
                gmk = getObj.GetComponent<IW_BridgeGimmickUI>();
            }
        }

        return gmk;
    }


    private static string GetCreatePathUI(GimmickUI type)
    {
        if (type == GimmickUI.OBS)
        {
            return "Prefab/Gimmick/UI_OperationOBS";
        }

        return "";
    }

    /// <summary>
    /// The base UI must be stored before Setup runs, because Setup reads it.
    /// </summary>
    void Init(IW_BaseGimmickUI gmkUI)
    {
        baseGimmickUI_ = gmkUI;
        Setup();
    }

    protected virtual void Setup()
    {

    }
}
