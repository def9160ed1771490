using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// An object a player can pick up. While held it follows GrabObject (the holder's hand), or,
    /// when the client places it directly (SetDirect, e.g. in front of the head in first person
    /// view), that pose. currentState is the client's record of who holds it.
    /// </summary>
    public class IW_Pickup : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // つかまれている状態
        public enum PickState
        {
            None,       //自分がつかんでいる・未定
            FreeHang,   //誰もつかんでいない
            LETGO,      //他Playerが見えない状態でつかんでいる
        }

        //--------------------------------------------------------------
        public PickState currentState = PickState.None;
        public Vector3 offsetPositionFps = Vector3.zero;            //一人称視点での頭からの位置
        public Quaternion offsetRotationFps = Quaternion.identity;  //一人称視点での頭からの向き

        [SerializeField] bool isSyncTransform_ = false;     //自身の位置を同期する

        bool isDirect_ = false;
        Vector3 directPosition_ = Vector3.zero;
        Quaternion directRotation_ = Quaternion.identity;

        //--------------------------------------------------------------
        public Transform GrabObject { get; set; } = null;       //つかんでいる手
        public bool IsCannotRelease { get; set; } = false;      //手放せない
        public bool IsSyncTransform => isSyncTransform_;

        //--------------------------------------------------------------
        // 位置を直接指定する（isDirectがfalseなら解除）
        public void SetDirect(bool isDirect, Vector3 position, Quaternion rotation)
        {
            isDirect_ = isDirect;
            directPosition_ = position;
            directRotation_ = rotation;
        }

        //--------------------------------------------------------------
        // 見た目の表示・非表示
        public void MeshRendererDisplay(bool isDisp)
        {
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.enabled = isDisp;
            }
        }

        //--------------------------------------------------------------
        void LateUpdate()
        {
            if (isDirect_)
            {
                transform.position = directPosition_;
                transform.rotation = directRotation_;
            }
            else if (GrabObject != null)
            {
                transform.position = GrabObject.position;
                transform.rotation = GrabObject.rotation;
            }
        }
    }
}
