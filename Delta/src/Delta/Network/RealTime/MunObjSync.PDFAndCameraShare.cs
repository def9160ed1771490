/*
 * Packs and unpacks the binary real-time messages for speech-to-text captions, shared PDF viewing,
 * PDF upload notices, shared camera play and stop, and intercom calls. Each RpcSend_ method sizes
 * a byte array from the fields it will write, fills it by advancing an offset by each field's
 * width, and hands it to a unicast, a nearcast or an entity broadcast. The matching RpcReceive_
 * method must read the same fields in the same order and widths, then passes the decoded values to
 * a singleton manager. Variable-length strings are written as an i32 byte length followed by that
 * many bytes, and receivers check each length against the buffer with IsWithinPacket before
 * reading it. Most layouts start with a 2-byte u16 that receivers read and discard; the PDF start
 * and stop broadcast layouts have no such prefix.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using ImageDistribution;
using Delta;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Avatar;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.SpeechToText;
using Delta.Ui.GameMenu.ShareContent;
using Paroxe.PdfRenderer;
using Delta.Network.RealTime;
using Delta.Ui;
using Delta.Ui.Common.Intercom;
using Delta.Network.Container;

namespace Delta.Network.RealTime {
public partial class MunObjSync : MonoBehaviour
{
#region UniWarp機能
// ----------------------------------------
// 音声認識系
// ----------------------------------------
private static bool IsWithinPacket(byte[] _data, uint _ofs, uint _len)
{
    // The offset is compared first, so the subtraction only runs when _ofs <= Length and the uint
    // difference cannot wrap. For example, a 20-byte buffer with _ofs 16 accepts _len up to 4 and
    // rejects 5. A negative i32 length that a caller casts to uint becomes a very large value and
    // fails here.
    return _ofs <= (uint)_data.Length && _len <= (uint)_data.Length - _ofs;
}

/// <summary>
/// Decodes a caption as a discarded u16 followed by five length-prefixed strings: language, text,
/// character id, character name and time. If any declared length overruns the buffer, the method
/// returns without forwarding anything, so the manager only ever receives complete messages.
/// </summary>
private void RpcReceive_SpeechToText(byte[] _data, uint _ofs) {
    
    string announceLang = "";
    string announceText = "";
    string userCharacterId = "";
    string userCharacterName = "";
    string speechTime = "";

    // The leading u16 is read and dropped, but the offset still advances by 2 so the following
    // fields line up with the sender's layout.
    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;

    uint announceLang_dataLength = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, announceLang_dataLength)) return;
    MrsGen.get_str(_data, _ofs, ref announceLang, announceLang_dataLength);
    // Each string advances the offset by its declared length, so a wrong length from the sender
    // shifts every later field.
    _ofs += announceLang_dataLength;

    uint announceText_dataLength = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, announceText_dataLength)) return;
    MrsGen.get_str(_data, _ofs, ref announceText, announceText_dataLength);
    _ofs += announceText_dataLength;

    uint userCharacterId_length = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, userCharacterId_length)) return;
    MrsGen.get_str(_data, _ofs, ref userCharacterId, userCharacterId_length);
    _ofs += userCharacterId_length;

    uint userCharacterName_length = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, userCharacterName_length)) return;
    MrsGen.get_str(_data, _ofs, ref userCharacterName, userCharacterName_length);
    _ofs += userCharacterName_length;

    uint speechTime_length = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, speechTime_length)) return;
    MrsGen.get_str(_data, _ofs, ref speechTime, speechTime_length);
    _ofs += speechTime_length;

    // This line is reached only when all five strings passed their bounds checks.
    SingletonMonoBehaviour<SpeechToTextManager>.Instance.ReceveSpeechToText(announceLang, announceText, userCharacterId, userCharacterName, speechTime);
}

// ----------------------------------------
// ネットワーク系
// ----------------------------------------
// ================
// PDF表示開始
// ================
public void RpcSend_StartSharePDFContents(string hostuuid,int userId, int bankid,int pageid,float scaleValue,UnityEngine.Vector3 imgPos,UnityEngine.Vector2 pointerPos, bool isOnTheWayJoin = false)
{
    uint ofs = 0;

    // 96 bytes = 2 (u16) + 64 (hostuuid) + 4 + 4 (bank and page ids) + 5 × 4 floats + 2 (bool),
    // exactly the widths RpcReceive_StartSharePDFContents reads back.
    byte[] data = new byte[96];

    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    // hostuuid occupies a fixed 64-byte slot whatever its actual length, and the reader reads the
    // same 64 bytes.
    MrsGen.set_str(data, ofs, hostuuid, 64);
    ofs += 64;
    MrsGen.set_i32(data, ofs, bankid);
    ofs += 4;
    MrsGen.set_i32(data, ofs, pageid);
    ofs += 4;
    MrsGen.set_f32(data, ofs, scaleValue);
    ofs += 4;
    // Only the x and y of imgPos are written, so its z component never reaches the receiver.
    MrsGen.set_f32(data, ofs, imgPos.x);
    ofs += 4;
    MrsGen.set_f32(data, ofs, imgPos.y);
    ofs += 4;
    MrsGen.set_f32(data, ofs, pointerPos.x);
    ofs += 4;
    MrsGen.set_f32(data, ofs, pointerPos.y);
    ofs += 4;
    // The bool takes 2 bytes in this layout, matching the 2-byte advance on the reader side.
    MrsGen.set_bool(data, ofs, isOnTheWayJoin);
    // The finished buffer goes only to the user whose id is cast to ulong below, under message id
    // 897.
    ofs += 2;

    // Unicastで送信
    OnUserUnicast.Invoke((ulong)userId, 897, data);
}

/// <summary>
/// Reads the 96-byte layout written by RpcSend_StartSharePDFContents and builds a Pdf/Sharing
/// ContentParam from bank, page, image position, scale and pointer position. If MakePdfDocument
/// returns a document for bankid, sharing starts at once. Otherwise a coroutine waits for the
/// download to end, then builds the same parameters from pdfController.PdfData.document.
/// </summary>
private void RpcReceive_StartSharePDFContents(byte[] _data, uint _ofs) {
    string hostuuid="";
    int bankid=-1;
    int pageid=-1;
    float scaleValue=0;
    float imgPosX=0;
    float imgPosY=0;
    float pointerPosX=0;
    float pointerPosY=0;
    bool isOnTheWayJoin = false;

    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;
    MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
    _ofs += 64;
    bankid = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    pageid = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    scaleValue = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    imgPosX = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    imgPosY = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    pointerPosX = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    pointerPosY = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    isOnTheWayJoin = MrsGen.get_bool(_data, _ofs);
    _ofs += 2;

    // A null result sends control to the else branch, which waits for the download instead of
    // starting the share.
    PDFDocument tmpPdfDoc = SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.MakePdfDocument(bankid);
    if(tmpPdfDoc != null) {
        ShareContentManager.ContentParam ctParam = new(
            ShareContentManager.ContentType.Pdf,
            PdfContentViewer.uiType.Sharing,
            new PdfContentViewer.PdfParam(
                tmpPdfDoc,
                bankIdx: bankid,
                pageIdx:pageid
            ),
            new PdfContentViewer.ScreenParam(
                    new Vector2(imgPosX,imgPosY),
                    scaleValue
            ),
            new PdfContentViewer.RayPointerParam(
                new Vector2(pointerPosX,pointerPosY)
            )
        );
        SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid,ctParam, isOnTheWayJoin);
    } else {
        // The coroutine runs on this MonoBehaviour, so Unity stops it if this object is destroyed
        // or deactivated before the download ends, and the share is then never started. The
        // delegate captures the decoded locals, so it uses the values from this message when it
        // fires.
        StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.WaitDownloadEnd(delegate {
            ShareContentManager.ContentParam ctParam = new(
                ShareContentManager.ContentType.Pdf,
                PdfContentViewer.uiType.Sharing,
                new PdfContentViewer.PdfParam(
                    SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.PdfData.document,
                    bankIdx: bankid,
                    pageIdx:pageid
                ),
                new PdfContentViewer.ScreenParam(
                        new Vector2(imgPosX,imgPosY),
                        scaleValue
                ),
                new PdfContentViewer.RayPointerParam(
                    new Vector2(pointerPosX,pointerPosY)
                )
            );
            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid,ctParam, isOnTheWayJoin);
        }));
    }
}
// ================
// PDF表示開始
// ブロードキャスト版
// ================
public void RpcSend_StartSharePDFContentsByBroadCast(string hostuuid, int bankid,int pageid,float scaleValue,UnityEngine.Vector3 imgPos,UnityEngine.Vector2 pointerPos, bool isOnTheWayJoin = false)
{
    uint ofs = 0;

    // 94 bytes = 64 (hostuuid) + 28 (two ints, five floats) + 2 (bool). Unlike the unicast version
    // there is no leading u16, so the two layouts are not interchangeable.
    byte[] data = new byte[94];

    MrsGen.set_str(data, ofs, hostuuid, 64);
    ofs += 64;
    MrsGen.set_i32(data, ofs, bankid);
    ofs += 4;
    MrsGen.set_i32(data, ofs, pageid);
    ofs += 4;
    MrsGen.set_f32(data, ofs, scaleValue);
    ofs += 4;
    MrsGen.set_f32(data, ofs, imgPos.x);
    ofs += 4;
    MrsGen.set_f32(data, ofs, imgPos.y);
    ofs += 4;
    MrsGen.set_f32(data, ofs, pointerPos.x);
    ofs += 4;
    MrsGen.set_f32(data, ofs, pointerPos.y);
    ofs += 4;
    MrsGen.set_bool(data, ofs, isOnTheWayJoin);
    ofs += 2;

    // Sent by entity broadcast under SHAREPDFCONTENTS_START_BROADCAST instead of to a single user.
    EntityBroadcast(NearcastType.SHAREPDFCONTENTS_START_BROADCAST, data, 0f);

}

/// <summary>
/// Reads the 94-byte broadcast layout starting directly at hostuuid, then follows the same
/// immediate-or-wait-for-download path as RpcReceive_StartSharePDFContents.
/// </summary>
private void RpcReceive_StartSharePDFContentsByBroadCast(byte[] _data, uint _ofs) {
    string hostuuid="";
    string myCharacterUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid;
    int bankid=-1;
    int pageid=-1;
    float scaleValue=0;
    float imgPosX=0;
    float imgPosY=0;
    float pointerPosX=0;
    float pointerPosY=0;
    bool isOnTheWayJoin = false;

    MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
    _ofs += 64;
    bankid = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    pageid = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    scaleValue = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    imgPosX = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    imgPosY = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    pointerPosX = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    pointerPosY = MrsGen.get_f32(_data, _ofs);
    _ofs += 4;
    isOnTheWayJoin = MrsGen.get_bool(_data, _ofs);
    _ofs += 2;

    PDFDocument tmpPdfDoc = SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.MakePdfDocument(bankid);
    if(tmpPdfDoc != null) {
        ShareContentManager.ContentParam ctParam = new(
            ShareContentManager.ContentType.Pdf,
            PdfContentViewer.uiType.Sharing,
            new PdfContentViewer.PdfParam(
                tmpPdfDoc,
                bankIdx: bankid,
                pageIdx:pageid
            ),
            new PdfContentViewer.ScreenParam(
                    new Vector2(imgPosX,imgPosY),
                    scaleValue
            ),
            new PdfContentViewer.RayPointerParam(
                new Vector2(pointerPosX,pointerPosY)
            )
        );
        SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid,ctParam, isOnTheWayJoin);
    } else {
        // This branch is the same deferred path as in the unicast receiver: the parameters are
        // built from PdfData.document once WaitDownloadEnd invokes the delegate.
        StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.WaitDownloadEnd(delegate {
            ShareContentManager.ContentParam ctParam = new(
                ShareContentManager.ContentType.Pdf,
                PdfContentViewer.uiType.Sharing,
                new PdfContentViewer.PdfParam(
                    SingletonMonoBehaviour<ShareContentManager>.Instance.pdfController.PdfData.document,
                    bankIdx: bankid,
                    pageIdx:pageid
                ),
                new PdfContentViewer.ScreenParam(
                        new Vector2(imgPosX,imgPosY),
                        scaleValue
                ),
                new PdfContentViewer.RayPointerParam(
                    new Vector2(pointerPosX,pointerPosY)
                )
            );
            SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStartSharePDFContent(hostuuid,ctParam, isOnTheWayJoin);
        }));
    }
}

// ================
// PDF表示停止
// ================
public void RpcSend_StopSharePDFContents(string hostuuid,int userId)
{
    uint ofs = 0;

    // 66 bytes = the 2-byte u16 prefix + the 64-byte hostuuid slot.
    byte[] data = new byte[66];

    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    MrsGen.set_str(data, ofs, hostuuid, 64);
    // The stop goes only to userId, under message id 899.
    ofs += 64;

    // Unicastで送信
    OnUserUnicast.Invoke((ulong)userId, 899, data);    // 送信
}

/// <summary>
/// Reads the u16 prefix and hostuuid and hands the stop to RecvStopSharePDFContent, the same call
/// the broadcast variant ends in.
/// </summary>
private void RpcReceive_StopSharePDFContents(byte[] _data, uint _ofs) {
    string hostuuid="";

    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;
    MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
    _ofs += 64;
    
    SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStopSharePDFContent(hostuuid);
}

// ================
// PDF表示停止
// ブロードキャスト版
// ================
public void RpcSend_StopSharePDFContentsByBroadcast(string hostuuid)
{
    uint ofs = 0;

    // 64 bytes: only the hostuuid slot, with no u16 prefix, matching
    // RpcReceive_StopSharePDFContentsByBroadcast.
    byte[] data = new byte[64];

    MrsGen.set_str(data, ofs, hostuuid, 64);
    ofs += 64;

    EntityBroadcast(NearcastType.SHAREPDFCONTENTS_STOP_BROADCAST, data, 0f);    // 送信
}

private void RpcReceive_StopSharePDFContentsByBroadcast(byte[] _data, uint _ofs) {
    string hostuuid="";

    // Reading starts directly at hostuuid because this broadcast layout has no u16 prefix.
    MrsGen.get_str(_data, _ofs, ref hostuuid, 64);
    _ofs += 64;
    
    SingletonMonoBehaviour<ShareContentManager>.Instance.RecvStopSharePDFContent(hostuuid);
}

// ================
// PDFドキュメントアップロード
// ブロードキャスト版
// ================
public void RpcSend_PDFDocumentUploadedByBroadcast(int roomId, string gimmickName, int contentNum, string path, string filename)
{
    // Each string slot is its UTF-8 byte count plus VRM_FACERIG_MOUTH_LEN. That same padded size
    // is written as the string's length prefix, so the reader skips the whole slot.
    int gimickNameLen = MrsGen.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
    int pathLen = MrsGen.UTF8.GetByteCount(path) + VRM_FACERIG_MOUTH_LEN;
    int filenameLen = MrsGen.UTF8.GetByteCount(filename) + VRM_FACERIG_MOUTH_LEN;
    // 2 (u16) + 4 (roomId) + 4 + name slot + 4 (contentNum) + 4 + path slot + 4 + filename slot =
    // 22 + the slots, which equals 8 + 4 + 4 + 4 + 2 here. For example, slots of 10, 20 and 12
    // bytes give a 64-byte array.
    Byte[] data = new byte[8 + gimickNameLen + 4 + 4 + pathLen + 4 + filenameLen + 2];
    uint ofs = 0;

    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    MrsGen.set_i32(data, ofs, roomId);
    ofs += 4;

    // gimmickName
    MrsGen.set_i32(data, ofs, gimickNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, gimmickName, (uint)gimickNameLen);
    ofs += (uint)gimickNameLen;

    // contentNum
    MrsGen.set_i32(data, ofs, contentNum);
    ofs += 4;

    // path
    MrsGen.set_i32(data, ofs, pathLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, path, (uint)pathLen);
    ofs += (uint)pathLen;

    // filename
    MrsGen.set_i32(data, ofs, filenameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, filename, (uint)filenameLen);
    ofs += (uint)filenameLen;

    
    // Broadcast under PDFDOCUMENT_UPLOADED. RpcReceive_PDFDocumentUploadedByBroadcast reads the
    // fields back in this order.
    EntityBroadcast(NearcastType.PDFDOCUMENT_UPLOADED, data, 0f);
}

/// <summary>
/// Decodes roomId, gimmick name, content number, path and filename, and returns early if any string
/// length overruns the buffer. It then logs the values and applies them through
/// BridgeGimmick.SetOverridePDFInfo, either at once or through a stored callback.
/// </summary>
public void RpcReceive_PDFDocumentUploadedByBroadcast(byte[] _data, uint _ofs)
{
    int roomId = 0;
    string gimcikName = "";
    int contentNum = 0;
    string path = "";
    string filename = "";
    
    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;
    roomId = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    uint gimmickName_dataLength = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, gimmickName_dataLength)) return;
    MrsGen.get_str(_data, _ofs, ref gimcikName, gimmickName_dataLength);
    _ofs += gimmickName_dataLength;

    // contentNum
    contentNum = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    uint path_dataLength = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, path_dataLength)) return;
    MrsGen.get_str(_data, _ofs, ref path, path_dataLength);
    _ofs += path_dataLength;

    uint filename_dataLength = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, filename_dataLength)) return;
    MrsGen.get_str(_data, _ofs, ref filename, filename_dataLength);
    _ofs += filename_dataLength;

    Debug.Log("other user pdf document uploaded!!!");
    Debug.Log("roomId : " + roomId  + " gimickName : " + gimcikName + " contentNumber : " + contentNum + " path : " + path + " filename : " + filename);

    // 空き時間シェア中のみシェア中のPDF更新
    // それ以外ではゲーム中にedu-bridgeからdownloadでORされてる
    if(SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared) {
        // While ShareContentsManager reports isShared, the override is not applied now. The values
        // captured here are handed to SetOverridePDFCallback and applied only when that callback
        // is invoked.
        SingletonMonoBehaviour<ShareContentsManager>.Instance.SetOverridePDFCallback = delegate
        {
            SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetOverridePDFInfo(contentNum, gimcikName, path, filename, 0);
        };
    } else {
        // When nothing is being shared, the override is applied immediately with the same
        // arguments.
        SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SetOverridePDFInfo(contentNum, gimcikName, path, filename, 0);
    }
}

// ================
// 共有カメラ　送信~表示
// ================
public void RpcSend_ShareCameraPlay(string execUserUuid, string shareUserUuid, string gimmickName, int cameraWidth, int cameraHeight, int cameraFlip)
{
    int gimickNameLen = MrsGen.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
    // The array size, 146 plus the gimmick name slot, matches the bytes written: 2 + 64 + 64 + 4 +
    // slot + 3 × 4.
    Byte[] data = new byte[132 + gimickNameLen + 4 + 4 + 4 + 2];
    uint ofs = 0;

    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    MrsGen.set_str(data, ofs, execUserUuid, 64);
    ofs += 64;

    MrsGen.set_str(data, ofs, shareUserUuid, 64);
    ofs += 64;

    MrsGen.set_i32(data, ofs, gimickNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, gimmickName, (uint)gimickNameLen);
    ofs += (uint)gimickNameLen;

    MrsGen.set_i32(data, ofs, cameraWidth);
    ofs += 4;
    MrsGen.set_i32(data, ofs, cameraHeight);
    ofs += 4;
    // cameraFlip travels as an int; the receiver treats only the value 1 as flipped.
    MrsGen.set_i32(data, ofs, cameraFlip);
    ofs += 4;

    // Sent through OnNearcast under id 918.
    OnNearcast.Invoke(this, 918, 0f, data, false, true);
}

/// <summary>
/// Decodes the executor and sharer uuids, the gimmick name, and the camera width, height and flip.
/// It starts the shared webcam receiver on the target gimmick object only when the local user is
/// not the executor, is inside that gimmick's play area, and the gimmick object is found.
/// </summary>
private void RpcReceive_ShareCameraPlay(byte[] _data, uint _ofs)
{
    string execUserUuid = "";
    string shareUserUuid = "";
    string gimcikName = "";
    int cameraWidth = 0;
    int cameraHeight = 0;
    int cameraFlip = 0;

    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;
    MrsGen.get_str(_data, _ofs, ref execUserUuid, 64);
    _ofs += 64;
    MrsGen.get_str(_data, _ofs, ref shareUserUuid, 64);
    _ofs += 64;

    uint gimmcikName_len = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, gimmcikName_len)) return;
    MrsGen.get_str(_data, _ofs, ref gimcikName, gimmcikName_len);
    _ofs += gimmcikName_len;
    cameraWidth = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    cameraHeight = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    cameraFlip = MrsGen.get_i32(_data, _ofs);
    _ofs += 4;

    // 操作送信元以外であること
    if ((SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "") != execUserUuid)
    {
        // 共有カメラギミックの上にいる場合表示
        if(IW_BridgeGimmick.instance.IsEnterShareCameraPlayArea(gimcikName))
        {
            // If any of these conditions fails, the message is dropped with no further action.
            // When no login uuid is available, the executor check compares against an empty
            // string.
            GameObject targetGimmickObject = IW_BridgeGimmick.instance.GetTargetShareCameraGimmick(gimcikName);
            if(targetGimmickObject != null)
            {
                // cameraFlip == 1 becomes true; 0 or any other value means not flipped.
                SingletonMonoBehaviour<ImageDistribution.ImageDistributionServiceManager>.Instance.PlayShareWebCamReceiver(shareUserUuid, targetGimmickObject, cameraWidth, cameraHeight, (cameraFlip == 1));
            }
        }
    }
}

// ================
// 共有カメラ　周囲表示停止
// ================
public void RpcSend_ShareCameraStop(string execUserUuid, string shareUserUuid, string gimmickName)
{
    int gimickNameLen = MrsGen.UTF8.GetByteCount(gimmickName) + VRM_FACERIG_MOUTH_LEN;
    // 134 + name slot bytes: 2 (u16) + 64 (executor uuid) + 64 (sharer uuid) + 4 (length) + slot.
    Byte[] data = new byte[132 + gimickNameLen + 2];
    uint ofs = 0;

    // 12月5日 拡張に対応
    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    // 操作送信者
    MrsGen.set_str(data, ofs, execUserUuid, 64);
    ofs += 64;

    MrsGen.set_str(data, ofs, shareUserUuid, 64);
    ofs += 64;

    MrsGen.set_i32(data, ofs, gimickNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, gimmickName, (uint)gimickNameLen);
    ofs += (uint)gimickNameLen;

    // 周囲
    OnNearcast.Invoke(this, 919, 0f, data, false, true);

    // 受け手に停止を送る
    if(execUserUuid != shareUserUuid && !string.IsNullOrEmpty(shareUserUuid))
    {
        // The same buffer is also unicast to the sharer under id 919 when the sharer is a
        // different, non-empty uuid. If that uuid is not in RoomInfoManager's list, only the
        // nearcast goes out.
        RoomUserinfo ui = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(shareUserUuid);
        if(ui != null)
        {
            OnUserUnicast.Invoke((ulong)ui.characterId, 919, data);
        }
    }
}

/// <summary>
/// Reads the layout written by RpcSend_ShareCameraStop, and the executor ignores its own stop. For
/// everyone else whose gimmick object is found, the webcam on that object is stopped. Receivers
/// other than the sharer also close the ShareCamera content view first.
/// </summary>
private void RpcReceive_ShareCameraStop(byte[] _data, uint _ofs)
{
    string execUserUuid = "";
    string shareUserUuid = "";
    string gimcikName = "";

    // 12月5日 拡張に対応
    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;

    MrsGen.get_str(_data, _ofs, ref execUserUuid, 64);
    _ofs += 64;

    MrsGen.get_str(_data, _ofs, ref shareUserUuid, 64);
    _ofs += 64;

    uint gimmcikName_len = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, gimmcikName_len)) return;
    MrsGen.get_str(_data, _ofs, ref gimcikName, gimmcikName_len);
    _ofs += gimmcikName_len;

    // 操作送信元以外であること
    string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
    if (myUuid != execUserUuid)
    {
        GameObject targetGimmickObject = IW_BridgeGimmick.instance.GetTargetShareCameraGimmick(gimcikName);
        if(targetGimmickObject != null)
        {
            // 受け手に送られた場合はStopコンテンツビューを呼ぶ
            if(myUuid != shareUserUuid)
            {
                // This runs only when the local user is neither the executor nor the sharer; the
                // sharer only has its webcam stopped.
                SingletonMonoBehaviour<ShareContentManager>.Instance.ShareStopView(ShareContentManager.ContentType.ShareCamera);
            }
            SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareWebCam(targetGimmickObject);
        }
    }
}

// ------------------------------------------
//  受付機
// ------------------------------------------
// 受付機ボタンからの送信
public void RpcSend_CallIntercom_Apply(string from_uuid, string gimmick_name, bool reConnect)
{
    // from_name is whatever NameToUUIDConvert returns for from_uuid. The receiver uses it as the
    // caller's name only when its own NameToUUIDConvert lookup comes back empty.
    string from_name = NameToUUIDConvert(from_uuid);
    int fromNameLen = MrsGen.UTF8.GetByteCount(from_name) + VRM_FACERIG_MOUTH_LEN;
    int gimickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + VRM_FACERIG_MOUTH_LEN;
    // 76 + both slots: 2 (u16) + 64 (uuid) + 4 + name slot + 4 + gimmick slot + 2 (bool). For
    // example, slots of 16 and 24 give 116 bytes.
    Byte[] data = new byte[68 + fromNameLen + 4 + gimickNameLen + 2 + 2];

    uint ofs = 0;

    // 12月5日 拡張に対応
    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    // from_uuid
    MrsGen.set_str(data, ofs, from_uuid, 64);
    ofs += 64;

    // from_name
    MrsGen.set_i32(data, ofs, fromNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, from_name, (uint)fromNameLen);
    ofs += (uint)fromNameLen;

    // gimmick_name
    MrsGen.set_i32(data, ofs, gimickNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, gimmick_name, (uint)gimickNameLen);
    ofs += (uint)gimickNameLen;

    MrsGen.set_bool(data, ofs, reConnect);
    ofs += 2;

    EntityBroadcast(NearcastType.CALLINTERCOM_APPLY, data, 0f);    // 送信
}

/// <summary>
/// Every receiver resets the called intercom's time count. Guests only record state. For a call
/// from someone else, they may close a stale popup on reconnect, mark the intercom's button as used
/// and store pushUserData, then return silently. For their own call they play the sound, also
/// clearing startDataFlag on reconnect. Other users handle the call only when it targets the
/// intercom they hold and no assignment change is in progress.
/// </summary>
private void RpcReceive_CallIntercom_Apply(byte[] _data, uint _ofs)
{
    string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
    string from_uuid = "";
    string from_name = "";
    string gimmck_name = "";
    bool reConnect = false;

    // 12月5日スタッフ呼び出し拡張（リアルタイムサーバで変更するのが大変なので受け取り側で合わせる）
    MrsGen.get_u16(_data, _ofs);
    _ofs += 2;

    // 呼んだ人のuuid
    MrsGen.get_str(_data, _ofs, ref from_uuid, 64);
    _ofs += 64;

    // 呼んだ人の名前
    uint from_name_len = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, from_name_len)) return;
    MrsGen.get_str(_data, _ofs, ref from_name, from_name_len);
    _ofs += from_name_len;

    // 呼ばれた受付機のgimmick_name
    uint gimmck_name_len = (uint)MrsGen.get_i32(_data, _ofs);
    _ofs += 4;
    if (!IsWithinPacket(_data, _ofs, gimmck_name_len)) return;
    MrsGen.get_str(_data, _ofs, ref gimmck_name, gimmck_name_len);
    _ofs += gimmck_name_len;

    // reConnect is the last field, so the offset is not advanced after it.
    reConnect = MrsGen.get_bool(_data, _ofs);

    // IntercomGetNumber turns the gimmick name into the index used below for intercomData.
    int intercom = SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomGetNumber(gimmck_name);
    SingletonMonoBehaviour<CallIntercomManager>.Instance.ResetTimeCount(intercom);

    if (SingletonMonoBehaviour<CallIntercomManager>.Instance.userType == USER_TYPE.Guest)
    {
        if (myUuid != from_uuid)
        {
            if(reConnect)   // 他人かつ再接続
            {
                // 呼出を行っていて接続相手↑が通知を送信しているIntercomと同じ
                // かつ後から呼出を行ったスタッフまたはエラーを起こしたスタッフの場合
                if(SingletonMonoBehaviour<CallIntercomManager>.Instance.pushIntecomName == gimmck_name
                    && SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.popupObj != null)
                {
                    // The popup is torn down only when it is in neither the WaitStaff nor the
                    // NotStaff state; in those two states it stays open.
                    if(SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.popupState != USER_POPUP_STATE.WaitStaff
                        && SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.popupState != USER_POPUP_STATE.NotStaff)
                    {
                        SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.isPushCallButton = false;
                        // Unity's Destroy removes the popup object later in the frame, while
                        // isPushCallButton and startData are cleared immediately.
                        UnityEngine.GameObject.Destroy(SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.popupObj);
                        SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.startData = null;
                    }
                }
            }

            // 送信者がスタッフならuseButtonFlagフラグを立てる
            SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[intercom].useButtonFlag = true;

            // ポップアップ通知用情報
            SingletonMonoBehaviour<CallIntercomManager>.Instance.pushUserData = new PushUserData(from_uuid, SingletonMonoBehaviour<CallIntercomManager>.Instance.JoinNumberConvert(from_uuid), gimmck_name);
            // Calls from other users end here for guests, so no sound plays for them.
            return;
        }
        else if (myUuid == from_uuid && reConnect == true)
        {
            // A guest's own reconnect clears startDataFlag and then falls through to the sound
            // below.
            SingletonMonoBehaviour<CallIntercomManager>.Instance.normalUserController.startDataFlag = false;
        }

        // 通知音
        SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomSound();
        return;

    }

    // Non-guests ignore calls for any intercom other than the one held in
    // boothStaffController.haveIntecomName.
    if (SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.haveIntecomName != gimmck_name)
    {
        return;
    }

    // 担当機の変更中なら弾く
    if (SingletonMonoBehaviour<CallIntercomManager>.Instance.callSetting) 
    {
        return;
    }

    // reconnectFlag takes the flag of the latest call that passed the two checks above.
    SingletonMonoBehaviour<CallIntercomManager>.Instance.reconnectFlag = reConnect;
    if (reConnect) 
    {
        SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.startPopupFlag = false;
        // On reconnect, the staff's existing popup is destroyed and startPopupFlag is cleared
        // before the new call data is stored.
        UnityEngine.GameObject.Destroy(SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.popupObj);
    }

    // 自分宛じゃなかったらデータ更新
    SingletonMonoBehaviour<CallIntercomManager>.Instance.pushIntecomName = gimmck_name;

    // 通知音
    SingletonMonoBehaviour<CallIntercomManager>.Instance.IntercomSound();

    // 通知用情報を作る
    IntercomData data = new IntercomData();
    data.user_uuid = from_uuid;
    // The displayed name prefers the receiver's own NameToUUIDConvert result for from_uuid and
    // falls back to the name carried in the packet when that is empty.
    data.user_name = NameToUUIDConvert(from_uuid);
    if (string.IsNullOrEmpty(data.user_name))
    {
        data.user_name = from_name;
    }

    // applyData is replaced as a whole, so a later call overwrites an earlier one that has not
    // been used yet.
    SingletonMonoBehaviour<CallIntercomManager>.Instance.boothStaffController.applyData = data;
}

// 受付機ボタンからの送信
public void RpcSend_CallIntercom_Start(string from_uuid, string to_uuid, string gimmick_name)
{
    int gimickNameLen = MrsGen.UTF8.GetByteCount(gimmick_name) + VRM_FACERIG_MOUTH_LEN;
    // 134 + name slot: 2 (u16) + 64 (from uuid) + 64 (to uuid) + 4 (length) + slot.
    Byte[] data = new byte[132 + gimickNameLen + 2];
    uint ofs = 0;

    // 12月5日 拡張に対応
    MrsGen.set_u16(data, ofs, 0);
    ofs += 2;

    // from_uuid
    MrsGen.set_str(data, ofs, from_uuid, 64);
    ofs += 64;

    // to_uuid
    MrsGen.set_str(data, ofs, to_uuid, 64);
    ofs += 64;
    
    // gimmick_name
    MrsGen.set_i32(data, ofs, gimickNameLen);
    ofs += 4;
    MrsGen.set_str(data, ofs, gimmick_name, (uint)gimickNameLen);
    ofs += (uint)gimickNameLen;

    // The call goes only to to_uuid's character, by unicast id 903. If that uuid is not in
    // RoomInfoManager's list, nothing is sent and the caller gets no indication.
    RoomUserinfo ui = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(to_uuid);
    if (ui != null)
    {
        OnUserUnicast.Invoke((ulong)ui.characterId, 903, data);    // 送信
    }
}
#endregion
}
}
