/*
 * Keeps one attach point per accessory slot in an avatar's bone hierarchy and swaps accessory
 * objects in and out of those points. SetUpBones must run first. It fills only the eyewear, pupil
 * and eyebrow slots, and every other slot stays null, so Set, GetAccessoryGameObject and
 * SetRendererEnabled skip those slots. The accessory is held as a child of its attach point, which
 * is how the getter and the renderer toggle find it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Delta.Avatar.Default
{
    public sealed class AccessoryAttacher : MonoBehaviour
    {
        public enum AccessoryType
        {
            Eyewear,

            Chest,

            Head,

            LeftHand,

            RightHand,

            Back,

            LeftEar,

            RightEar,

            Pupil,

            Eyebrow,

            /// <summary>
            /// Not a slot: its value sizes the attach-point array, so a slot added before it gets
            /// an array entry automatically.
            /// </summary>
            Max,
        }

        public void SetUpBones(Transform root)
        {
            // The indices follow the enum order: 0 is Eyewear, 8 is Pupil and 9 is Eyebrow.
            this.accessoryAttachTransforms_[0] = root.FindRecursive("eyewear_acs_position");
            this.accessoryAttachTransforms_[8] = root.FindRecursive("eyes_acs_position");
            this.accessoryAttachTransforms_[9] = root.FindRecursive("eyebrow_acs_position");
        }

        public void Set(AccessoryType type, global::UnityEngine.GameObject accessory)
        {
            Transform transform = this.accessoryAttachTransforms_[(int)type];
            if (transform != null)
            {
                // Every current child is destroyed first, so passing a null accessory just empties
                // the slot.
                for (int idx = 0; idx < transform.childCount; ++idx)
                {
                    UnityEngine.Object.Destroy(transform.GetChild(idx).gameObject);
                }
                if (accessory != null)
                {
                    // Reparenting and resetting the local transform puts the accessory exactly on
                    // the attach point at unit scale. Shadows are then turned off on all of its
                    // mesh renderers.
                    accessory.transform.parent = transform;
                    accessory.transform.localPosition = Vector3.zero;
                    accessory.transform.localScale = Vector3.one;
                    accessory.transform.localRotation = Quaternion.identity;
                    foreach (var meshRenderer in accessory.GetComponentsInChildren<MeshRenderer>())
                    {
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                }
            }
        }

        public GameObject GetAccessoryGameObject(AccessoryType type)
        {
            Transform transform = this.accessoryAttachTransforms_[(int)type];
            if (transform != null && transform.childCount > 0)
            {
                return transform.GetChild(0)?.gameObject;
            }
            return null;
        }

        public void SetRendererEnabled(bool isEnabled)
        {
            foreach (Transform transform in this.accessoryAttachTransforms_)
            {
                if (transform != null)
                {
                    for (int child_idx = 0; child_idx < transform.childCount; ++child_idx)
                    {
                        // This covers every Renderer under each attached accessory, not only the
                        // MeshRenderers whose shadows Set turned off.
                        foreach (Renderer renderer in transform.GetChild(child_idx).GetComponentsInChildren<Renderer>())
                        {
                            renderer.enabled = isEnabled;
                        }
                    }
                }
            }
        }

        private Transform[] accessoryAttachTransforms_ = Enumerable.Repeat<Transform>(null, (int)AccessoryType.Max).ToArray<Transform>();
    }
}
