/*
 * Gives an avatar three transforms: one for the camera and one for each hand. MakeAdjustNode finds
 * or adds the component, can clear the transforms already set, then calls ComponentCustomDataSet.
 * ComponentCustomDataSet fills each transform that is still empty with a new child node under the
 * matching humanoid bone. When the avatar has no humanoid animator, the node goes under the
 * component's own object instead. Transforms set in the editor are kept unless remake clears them.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Avatar
{
    /// <summary>
    /// The points of an avatar the client holds on to: the camera (eye) point and the two hands.
    /// Unless the avatar sets them, they are made as adjust nodes under the humanoid head and
    /// hand bones.
    /// </summary>
    public class IW_AvatarCustom : MonoBehaviour
    {
        //--------------------------------------------------------------
        const float DefaultEyeHeight = 1.5f;    //頭が無い時の目の高さ

        //--------------------------------------------------------------
        [SerializeField] Transform cameraTransform_ = null;
        [SerializeField] Transform lHandTransform_ = null;
        [SerializeField] Transform rHandTransform_ = null;

        //--------------------------------------------------------------
        public Transform CameraTransform => cameraTransform_;
        public Transform LHandTransform => lHandTransform_;
        public Transform RHandTransform => rHandTransform_;

        //--------------------------------------------------------------
        // アバターに調整ノードを作る。addComponentならIW_AvatarCustomが無ければ付ける。
        // remakeなら設定済みのノードも作り直す
        public static void MakeAdjustNode(GameObject avatar, bool addComponent, bool remake = true)
        {
            if (avatar == null)
            {
                return;
            }
            // GetComponentInChildren also checks the avatar object itself, so an existing
            // component on the root or on a child is reused instead of a second one being added.
            var custom = avatar.GetComponentInChildren<IW_AvatarCustom>();
            if (custom == null)
            {
                if (!addComponent)
                {
                    return;
                }
                custom = avatar.AddComponent<IW_AvatarCustom>();
            }
            if (remake)
            {
                // Clearing all three makes ComponentCustomDataSet build fresh nodes; the old nodes
                // are not destroyed here and stay in the hierarchy.
                custom.cameraTransform_ = null;
                custom.lHandTransform_ = null;
                custom.rHandTransform_ = null;
            }
            custom.ComponentCustomDataSet();
        }

        //--------------------------------------------------------------
        // 設定の無いノードをボーンから作る
        public void ComponentCustomDataSet()
        {
            var animator = GetComponentInChildren<Animator>();
            // Bone returns null when there is no animator, the rig is not humanoid, or the bone is
            // not mapped; each caller then falls back to this object's transform.
            Transform Bone(HumanBodyBones bone) => (animator != null && animator.isHuman) ? animator.GetBoneTransform(bone) : null;

            if (cameraTransform_ == null)
            {
                var head = Bone(HumanBodyBones.Head);
                cameraTransform_ = MakeNode("CameraAdjustNode", head != null ? head : transform);
                if (head == null)
                {
                    // With no head, the node sits on this object at DefaultEyeHeight, a local
                    // position of (0, 1.5, 0); a node under the head keeps a zero offset.
                    cameraTransform_.localPosition = Vector3.up * DefaultEyeHeight;
                }
            }
            if (lHandTransform_ == null)
            {
                var hand = Bone(HumanBodyBones.LeftHand);
                lHandTransform_ = MakeNode("LHandAdjustNode", hand != null ? hand : transform);
            }
            if (rHandTransform_ == null)
            {
                var hand = Bone(HumanBodyBones.RightHand);
                rHandTransform_ = MakeNode("RHandAdjustNode", hand != null ? hand : transform);
            }
        }

        //--------------------------------------------------------------
        static Transform MakeNode(string name, Transform parent)
        {
            var node = new GameObject(name).transform;
            node.SetParent(parent, false);
            return node;
        }
    }
}
