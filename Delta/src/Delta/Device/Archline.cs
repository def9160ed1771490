/*
 * Draws a ballistic arc with a LineRenderer from a start point and a starting velocity, stepping
 * under a constant downward pull and stopping where a short probe ray first meets a collider.
 * Start finds or adds the LineRenderer and sets up the material to scroll. After that, each
 * ObmitUpdate call scrolls the texture, rebuilds the points, moves the optional hit marker and
 * returns the hit. SetlineActive shows or hides the line and marker, creating the marker from
 * hitPrefab on first use. ObmitUpdate returns an empty result and SetlineActive does nothing until
 * Start has set the renderer.
 */
using UnityEngine;
using System.Collections.Generic;
using Delta.Core.Utility;

namespace Delta.Device
{
    public class Archline : MonoBehaviour
    {
        private LineRenderer Obmit = null;
        [SerializeField]
        private Material lineMat = null;
        [SerializeField] 
        private bool rollX = false;
        [SerializeField]
        private bool rollY = false;
        [SerializeField]
        private float texSpeedX = 0.05f;
        [SerializeField]
        private float texSpeedY = 0.05f;
        /// <summary>
        /// Step length along the arc: each point moves by velocity times this, and each probe ray
        /// reaches twice this distance.
        /// </summary>
        private float curveAccyracy = 0.3f; //ファンクション処理の終了タイミングの調整の為のメンバ変数値
        private int orbitPoint = 70; //ラインポイントの個数
        private float grabity = 0.1f; //重力
        private float offsetX = 0;
        private float offsetY = 0;
        [SerializeField]
        private string nonhitLayer = "UI"; //当たり判定Layerのstr
        [SerializeField]
        private GameObject hitPrefab = null;
        private GameObject hitObj = null; 

        /// <summary>
        /// Result of ObmitUpdate: the hit point and whether anything was hit; pos stays zero when
        /// onPlane is false.
        /// </summary>
        public struct MovePoint
        {
            public Vector3 pos;
            public bool onPlane;
        }

        private void Start()
        {
            if (GetComponent<LineRenderer>())
            {
                Obmit = GetComponent<LineRenderer>();
            }
            else
            {
                Obmit = gameObject.AddComponent<LineRenderer>();
            }
            // The line always has exactly orbitPoint positions, the same count ObmitUpdate fills
            // each call.
            Obmit.positionCount = orbitPoint;

            if (lineMat)
            {
                // Works on a copy, so scrolling the offset does not change the shared material
                // asset.
                lineMat = Instantiate(lineMat);
                if(Obmit)
                {
                    Obmit.material = lineMat;
                }
            }
            else
            {
                if (Obmit)
                {
                    // With no material assigned, the renderer's own material is taken so MatUpdate
                    // still has one to scroll.
                    lineMat = Obmit.material;
                }
            }
        }

        private void MatUpdate()
        {
            if (!lineMat) 
            {
                return; 
            }

            if (rollX)
            {
                offsetX += texSpeedX;
                // Wraps the offset back into about -1..1: 0.98 plus 0.05 gives 1.03, which becomes
                // 0.03; a whole-unit shift leaves the texture looking the same.
                if(1.0f < offsetX)
                {
                    offsetX --;
                }
                if(-1.0f > offsetX)
                {
                    offsetX ++;
                }
            }

            if (rollY)
            {
                offsetY += texSpeedY;
                if(1.0f < offsetY)
                {
                    offsetY --;
                }
                if(-1.0f > offsetY)
                {
                    offsetY ++;
                }
            }
            lineMat.mainTextureOffset = new Vector2(offsetX, offsetY);
        }

        public Archline.MovePoint ObmitUpdate(Vector3 pos, Vector3 vec)
        {
            MatUpdate();
            MovePoint move;
            move.pos = Vector3.zero;
            move.onPlane = false;
            if (!Obmit) 
            {
                return move; 
            }

            Vector3 StartPos = pos; //起点
            Vector3 v = vec; //力を加える向き [反射させるのでVector3型の値に直す]

            Ray ray = new Ray(); //ラインとの当たり判定に使用するレイ
            RaycastHit hit; //レイが何かに衝突した時の情報を保持する型
            Vector3 hitP = Vector3.zero; //hitiの座標が格納される
            bool onPlane = false;
            List<Vector3> pointList = new List<Vector3>();
            
            // Layers 5 and 9 are left out of the probe rays; a collider on any other layer can
            // stop the line.
            int layermask = ~((1 << 5) | (1 << 9));

            //線を引く
            for (int i = 0; i < orbitPoint; i++)
            {
                pointList.Add(StartPos);

                //rayが当たったら一番近いところで止める
                if (!onPlane)
                {
                    ray.origin = StartPos;
                    ray.direction = v;
                    if (Physics.Raycast(ray, out hit, curveAccyracy * 2f, layermask))
                    {
                        hitP = hit.point;
                        onPlane = true;
                    }
                    //レイを飛ばして移動させながら線に引く
                    StartPos+= v * curveAccyracy;
                    // Gravity lowers the vertical speed by 0.1 × 0.3 = 0.03 per step: from vec
                    // (0,1,0) the second point is 0.3 higher and the next step rises only 0.291.
                    v.y -= grabity* curveAccyracy;
                }
            }
            
            move.pos = hitP;
            move.onPlane = onPlane;
            
            if(hitObj)
            {
                hitObj.transform.position = hitP;
            }
            
            Obmit.SetPositions(pointList.ToArray());
            return move;
        }

        public void SetlineActive(bool f)
        {
            if (!Obmit) 
            { 
                return; 
            }
            Obmit.enabled = f;
            if(hitObj)
            {
                hitObj.SetActive(f);
            }
            else
            {
                if(hitPrefab)
                {
                    // The marker is created once, on the first call that finds a prefab, and
                    // reused after that.
                    hitObj = Instantiate(hitPrefab);
                    hitObj.SetActive(f);
                }
            }
        }
    }
}
