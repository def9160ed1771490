/*
 * Holds the scene references that configure one waiting line: entrance and in-line detection
 * areas, the exit and passage colliders, an auto-move target, the area voice chat object with its
 * end-detection areas, and the ordered wait positions. It has no logic of its own. Per the
 * headers, the number of wait positions sets the line's capacity and the ID should be unique for
 * each line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Area
{
    public class IW_WaitingLineSpindle : MonoBehaviour
    {
        [Header("入口になるプレイヤー検知用エリア範囲")]
        public IW_AvatarDetectionArea _entranceArea;
        [Header("待機列中用プレイヤー検知用エリア範囲")]
        public IW_AvatarDetectionArea _waitingLineArea;
        [Header("出口のコライダーオブジェクト")]
        public GameObject _exitColliderObj;
        [Header("自動移動の際のプレイヤーの目標地点")]
        public Transform _autoMoveTGPos;
        [Header("サークルスペースのエリアチャット範囲オブジェクト(エリアボイスチャット範囲です。)")]
        public GameObject _areaVoiceChatObj;
        [Header("通路用コライダーオブジェクト(待機中のプレイヤーは外に出れる為オンオフの必要がある)")]
        public GameObject _waitingLineCollider;
        [Header("エリアボイスチャット終了検知範囲リスト(ここのオブジェクトに触れれば即終了)")]
        public List<IW_AvatarDetectionArea> _areaVoiceChatEndErea = new List<IW_AvatarDetectionArea>();
        [Header("待機列でのプレイヤーの待機位置リスト(これにより最大待機人数も設定できる)")]
        public List<Transform> _playerWaitPosList = new List<Transform>();
        [Header("この待機列オブジェクト用待機列ID(WorldUpload時に自動割当てされるユニークなIDが好ましい)")]
        public System.UInt32 _uniqueWaitingLineID = 1953674433u;
    }
}
