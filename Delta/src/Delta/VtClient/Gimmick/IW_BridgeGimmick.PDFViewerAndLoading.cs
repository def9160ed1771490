using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Delta.Ui.Common;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using Newtonsoft.Json;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using PopupManager = Delta.Ui.Common.PopupManager;
using UserInfoManager = Delta.Avatar.UserInfoManager;
using Delta.VtClient.Gimmick.PDF;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// ギミックとしてUI表示をする為の管理クラス
    /// IW_Bridgeの分割管理
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// テクスチャのリサイズを行う、エディタではjpeg拡張子で読込伴うので
        /// IOS等はpng alphaのみ対応になのでjpegを選ぶと読み込み不可にそれを改修する処理
        /// </summary>
        /// <param name="originalTexSize">ヘッダから取得した画像のステータスサイズ（レート縮小対応をとっている）</param>
        public static Vector2 TextureResize(Vector2 originalTexSize)
        {
            Vector2 newSize = default;
            var gcd = GetGcd((int)(originalTexSize.x), (int)(originalTexSize.y));
            var rate_w = originalTexSize.x / gcd;
            var rate_h = originalTexSize.y / gcd;
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    if (originalTexSize.x < 512 && originalTexSize.y < 512)
                    {
                        newSize = new Vector2(originalTexSize.x, originalTexSize.y);
                        break;
                    }
                    while (true)
                    {
                        float w_ = gcd * rate_w;
                        float h_ = gcd * rate_h;
                        if (w_ < 512 && h_ < 512)
                        {
                            newSize.x = w_;
                            newSize.y = h_;
                            break;
                        }
                        else
                        { //割り当てる数値の調整
                            rate_w = rate_w / 2;
                            rate_h = rate_h / 2;
                        }
                    }
                    break;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    if (originalTexSize.x < 512 && originalTexSize.y < 512)
                    {
                        newSize = new Vector2(originalTexSize.x, originalTexSize.y);
                        break;
                    }
                    while (true)
                    {
                        float w_ = gcd * rate_w;
                        float h_ = gcd * rate_h;
                        if (w_ < 512 && h_ < 512)
                        {
                            newSize.x = w_;
                            newSize.y = h_;
                            break;
                        }
                        else
                        {

                            rate_w = rate_w / 2;
                            rate_h = rate_h / 2;
                        }
                    }
                    break;
            }
            Debug.Log("texture resize " + newSize.ToString());
            return newSize;

        }

        public static int GetGcd(int numA, int numB)
        {
            if (numA < numB)
            {
                return GetGcd(numB, numA);
            }

            while (numB != 0)
            {
                var temp = numA % numB;
                numA = numB;
                numB = temp;
            }

            return numA;
        }


        /// <summary>
        /// PDFの表示。
        /// </summary>
        /// <param name="obj">ゲームオブジェクト</param>
        /// <param name="isDisp">表示するか非表示にするか</param>
        /// <param name="assign">ドキュメントアサイン</param>
        /// <param name="page">ページ番号</param>
        /// <param name="isViewer">ビュワー表示するか</param>
        /// <param name="isBroad">ブロードキャストするか</param>
        public void SendPDFDisplay(GameObject obj, bool isDisp, int assign, int page, ViewerType isViewer, bool isBroad)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize sync = GetGimmickSynchronize(obj);
                if (sync)
                {
                    int size = IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.PDF_DISPLAY);
                    byte[] syncData = new byte[size];
                    MrsGen.set_bool(syncData, 0, true);
                    MrsGen.set_bool(syncData, 1, isDisp);
                    MrsGen.set_i32(syncData, 2, assign);
                    MrsGen.set_i32(syncData, 6, page);
                    MrsGen.set_i8(syncData, 10, (sbyte)isViewer);

                    SendSynchronize(sync, IW_GimmickActionType.PDF_DISPLAY, syncData, isBroad);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_PDFDisplay : " + obj.ToString());
                }
            }
        }
        /// <summary>
        /// PDF表示受け取り
        /// </summary>
        /// <param name="obj">ゲームオブジェクト</param>
        /// <param name="data">受け取りデータ</param>
        private void RecievePDFDisplay(IW_GimmickSynchronize obj, byte[] data)
        {
            bool contain = MrsGen.get_bool(data, 0);
            if (contain)
            {
                bool isDisp = MrsGen.get_bool(data, 1);
                int assign = MrsGen.get_i32(data, 2);
                int nextPage = MrsGen.get_i32(data, 6);
                sbyte isViewer = MrsGen.get_i8(data, 10);
                SetPDFDisplay(obj.gameObject, isDisp, assign, nextPage, (ViewerType)isViewer, false);
            }
        }

        /// <summary>
        /// ビュワー作成・操作
        /// </summary>
        /// <param name="dispAssign">ドキュメントアサイン-1クリア</param>
        /// <param name="page">ページ番号</param>
        /// <param name="isLocal">ローカル表示フラグ</param>
        /// <param name="bank">ドキュメントデータ</param>
        private void MakeViewer(int dispAssign, int page, bool isLocal, IW_PDFBank bank)
        {
            if (isLocalViewer_ && !isLocal && dispAssign < 0)
            {
                return;
            }
            // ビュワーの破棄！
            if (dispAssign < 0 || previewViewerAssign_ != dispAssign)
            {
                if (usingPDFViewer_ != null)
                {
                    Destroy(usingPDFViewer_);
                    usingPDFViewer_ = null;
#if !UNITY_WEBGL
                    //アニメーション処理を戻す
                    if (dispAssign < 0)
                    {
                        UserInfoManager.Instance.SetAnimationParameterSync(Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.ReadingParam, false);
                    }
#endif          
                }
                // パイクのポップアップも閉じる（閉じた後のコールバックは外して、次に開くポップアップを消させない）
                if (popup != null)
                {
                    popup.AfterCloseAnimationCallback = null;
                    popup.OnClickClose();
                    popup = null;
                    UserInfoManager.Instance.SetAnimationParameterSync(Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.ReadingParam, false);
                }
            }

            if (dispAssign >= 0)
            {
                if ((previewViewerAssign_ != dispAssign) || ((usingPDFViewer_ == null) && (popup == null)))
                {
                    if(Core.Utility.AppConfig.projectId != Core.Utility.AppConfig.ProjectId.Pike)
                    {

                        usingPDFViewer_ = new GameObject("PDFCanvas");
                        Canvas usingCanvas = usingPDFViewer_.AddComponent<Canvas>();
                        usingCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                        RectTransform gameobjectRectTransform = usingCanvas.GetComponent<RectTransform>();
                        gameobjectRectTransform.offsetMin = new Vector2(0f, 0f);
                        gameobjectRectTransform.offsetMax = new Vector2(0f, 0f);
                        usingCanvas.sortingOrder = 10;
                        usingPDFViewer_.AddComponent<CanvasScaler>();
                        usingPDFViewer_.AddComponent<GraphicRaycaster>();
                        Image blackWall = usingPDFViewer_.AddComponent<Image>();
                        blackWall.color = new Color(0f, 0f, 0f, 0f);
                        GameObject prefab = Object.Instantiate(Resources.Load<GameObject>("PDFViewer"));
                        DocumentFileOperation fileOver = prefab.GetComponentInChildren<DocumentFileOperation>();
                        fileOver.bankId_ = dispAssign;
                        fileOver.PdfViewer_ = prefab.GetComponent<PDFViewer>();
                        prefab.transform.SetParent(usingPDFViewer_.transform, true);
                        prefab.GetComponent<PDFViewer>().BytesSupplierComponent = this;
                        prefab.GetComponent<PDFViewer>().BytesSupplierFunctionName = "GetPDFDataBytes";
                        prefab.GetComponent<PDFViewer>().LoadAtPageIndex = page;
                        prefab.GetComponent<PDFViewer>().SetCloseCallback(ClosePFDButton);
                    }else{
                        // パイクのPDF表示処理に書き換え
                        popup = (PopupCommonPDF)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_PDF");
                        popup.Initialize("サンプル",null);
                        UserInfoManager.Instance.SetAnimationParameterSync(Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.ReadingParam, true);
                        popup.AfterCloseAnimationCallback = ClosePFDButton;
                        usingPDFViewer_ = null;
                        Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Add("PDFDisplay");
                        popup.OnClose = delegate {
                            Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControlStacker.Remove("PDFDisplay");
                        };  
                        leftDirection = true;  
                    }
                    isLocalViewer_ = isLocal;
                }

                if(Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Pike)
                {
                    reload(bank, dispAssign, page);
                }
                previewViewerAssign_ = dispAssign;
            }
        }

        /// <summary>
        /// pikeプロジェクトのPDF読込処理
        /// pikeプロジェクトはAVProVideo使用できない為書き換えしか考えられない
        /// </summary>
        /// <param name="bank">PDF情報のデータ</param>
        /// <param name="dispAssign">PDFのアサイン</param>
        /// <param name="page">ページ番号</param>
        private void reload(IW_PDFBank bank, int dispAssign, int page)
        {
            PDFDocument pdfDocument = GetPDFListMember(bank, dispAssign, page, true, null, ViewerType.OldViewer);
            if (pdfDocument == null)
            {
                return;
            }
            int maxPage = pdfDocument.GetPageCount();
            bool isMaxPage = page >= maxPage - 2 && !(page == 0 && maxPage == 2);
            bool isMinPage = page == 0;
            if (leftDirection)
            {
                popup.LeftPageCallbacker.GetComponent<Button>().interactable = !isMaxPage;
                popup.RightPageCallbacker.GetComponent<Button>().interactable = !isMinPage;
            }
            else
            {
                popup.LeftPageCallbacker.GetComponent<Button>().interactable = !isMinPage;
                popup.RightPageCallbacker.GetComponent<Button>().interactable = !isMaxPage;
            }

            if (Core.Utility.AppConfig.projectId == Core.Utility.AppConfig.ProjectId.Pike)
            {
                var texture = MakePDFTexture(pdfDocument, page);
                Sprite sprite = null;
                if (leftDirection)
                {
                    var scale = getScale(pdfDocument, page);

                    popup.RightPage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    popup.RightPage.transform.localScale = scale;
                    page++;
                    if (page != 1 && page <= maxPage - 1)
                    {
                        scale = getScale(pdfDocument, page);
                        texture = MakePDFTexture(pdfDocument, page);
                        popup.LeftPage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        popup.LeftPage.transform.localScale = scale;
                    }
                    else
                    {
                        popup.LeftPage.sprite = sprite;
                    }

                }
                else
                {
                    var scale = getScale(pdfDocument, page);
                    popup.LeftPage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    popup.LeftPage.transform.localScale = scale;
                    page++;
                    if (page != 1 && page <= maxPage - 1)
                    {
                        texture = MakePDFTexture(pdfDocument, page);
                        popup.RightPage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        popup.RightPage.transform.localScale = scale;
                    }
                    else
                    {
                        popup.RightPage.sprite = sprite;
                    }
                }
            }
            previewViewerAssign_ = dispAssign;
        }

        /// <summary>
        /// 画像の縦横比とオブジェクトのサイズ比に合わせてスケールを出す
        /// </summary>
        /// <param name="pdfDocument">PDF表示枠管理のデータ</param>
        /// <param name="page">ページ番号</param>
        /// <returns>処理後のスケール</returns>
        private Vector3 getScale(PDFDocument pdfDocument, int page)
        {
            var texture = MakePDFTexture(pdfDocument, page);
            Vector3 scale = Vector3.one;
            float texScale = (float)texture.width / texture.height;
            bool isScaleY = false;
            if (texture.width > texture.height)
            { //横長の場合
                float y = texture.height * 620f / texture.width;
                if (y <= 868f)
                {
                    isScaleY = true;
                }
            }
            else
            {
                float x = texture.width * 868f / texture.height;
                if (x > 620f)
                {
                    isScaleY = true;
                }
            }

            //高さ基準
            if (isScaleY)
            {
                float x = 1 / texScale * 620;
                scale.y = x / 868;
            }
            //幅基準
            else
            {
                float y = texScale * 868;
                scale.x = y / 620;
            }
            return scale;
        }

        /// <summary>
        /// ファイル取得処理用の窓口
        /// </summary>
        /// <returns>対応するアサインのバイト配列</returns>
        public byte[] GetPDFDataBytes()
        {
            return GetPDFDataBytesByAssign(previewViewerAssign_);
        }

        /// <summary>
        /// 指定のアサインのバイト配列を取得する
        /// </summary>
        /// <param name="assign">対象のアサイン</param>
        /// <returns>対応するアサインのバイト配列</returns>
        public byte[] GetPDFDataBytesByAssign(int assign)
        {
            GameObject worldControler = GetStaticInWorld();
            if (worldControler != null)
            {
                if ((worldControler.TryGetComponent<IW_PDFBank>(out IW_PDFBank bank)) && assign >= 0 && assign < bank.PDFList_.Count)
                {
                    if (pdfEmbededList_[assign].bytes_ != null)
                    {
                        return pdfEmbededList_[assign].bytes_;
                    }
                    return bank.PDFList_[assign].buff_.bytes;
                }
            }
            return null;
        }




        /// <summary>
        /// ビュワーのクローズボタン
        /// </summary>
        private void ClosePFDButton()
        {
            reserveViewerDestroy_ = true;
        }

        /// <summary>
        /// ドキュメント表示マネージャー初期化部
        /// </summary>
        private void AwakePDFObject()
        {

            string pdfFileDirectory = GetPDFFilePath();
            if (!Directory.Exists(pdfFileDirectory))
            {
                Directory.CreateDirectory(pdfFileDirectory);
            }

            if (pdfCacheIdManager_ == null)
            {
                //初回の起動
                pdfCacheIdManager_ = new PDFCacheIDManager();

                byte[] loadedBytes = Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().BlockLoad(PDFCHACHE_BIN, GetPDFFilePath());
                if (loadedBytes != null && loadedBytes.Length > 0)
                {
                    byte[] decenryptedBytes = IW_CryptManager.Decrypt(loadedBytes, PDF_ID_IVVEC,
                        System.Text.Encoding.ASCII.GetBytes(PDF_ID_KEY));

                    if (decenryptedBytes != null)
                    {
                        string jsonFile = System.Text.Encoding.UTF8.GetString(decenryptedBytes);
                        pdfCacheIdManager_.JsonToDicsionary(jsonFile);
                    }
                }

                pdfCacheIdManager_.SynchroSaveLoadDate();
            }

            if (pdfThumbnailCacheManager_ == null)
            {
                pdfThumbnailCacheManager_ = gameObject.AddComponent<PDFThumbnailCacheManager>();
            }

            if (pdfTextureManager_ == null)
            {
                pdfTextureManager_ = gameObject.AddComponent<PDFTextureManager>();
            }
        }

        /// <summary>
        /// ドキュメント通常時更新処理
        /// </summary>
        private void CheckPDFObject()
        {
            WatchPDFDownload();         //PDFのダウンロード管理

            WatchPDFLoading();          //PDFの読込決定処理

            WatchPDFThumbnailDownload();//PDFサムネイル用のプレビュー管理

            WatchThumbnailLoading();    //PDFのサムネイルの読込決定処理

            WatchNewThumbnailDownload();//PDFのダウンロード予約管理

            WatchNewThumbnailLoading();//PDFのサムネイルの読込決定処理



            //ダウンロード状況を更新する
            if (!pdfCacheIdManager_.SaveFlag && pdfCacheIdManager_.IsModifiedData())
            {
                string jsonData = pdfCacheIdManager_.DictionaryToJson();
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(PDF_ID_KEY);

                Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().GetCryptManager().StartEncrypt(System.Text.Encoding.UTF8.GetBytes(jsonData),
                    keyBytes, PDF_ID_IVVEC, IDEncrypted);

                pdfCacheIdManager_.SynchroSaveLoadDate();
                pdfCacheIdManager_.SaveFlag = true;
            }
        }
        /// <summary>
        /// 符号化完了報告
        /// </summary>
        /// <param name="result">完了結果</param>
        /// <param name="contextt">サブコンテキスト</param>
        public void IDEncrypted(byte[] result, CallbackContext contextt)
        {
            if (result != null && result.Length > 0)
            {
                Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartSave(PDFCHACHE_BIN, GetPDFFilePath(),
                    result, IDSaveDelegate);
            }
            else
            { //符号化失敗
                pdfCacheIdManager_.SaveFlag = false;
                Debug.LogError("ID符号化に失敗");
            }
        }

        /// <summary>
        /// ドキュメント表示マネージャー安定化の格納処理
        /// </summary>
        private void LateCheckPDFObject()
        {
            //閉じる場合
            if (reserveViewerDestroy_)
            {
                reserveViewerDestroy_ = false;
                Destroy(usingPDFViewer_);
                usingPDFViewer_ = null;
                popup = null;
                UserInfoManager.Instance.SetAnimationParameterSync(Core.Utility.SingletonMonoBehaviour<Device.MoveManager>.Instance.ReadingParam, false);
            }
        }

        /// <summary>
        /// ドキュメント表示マネージャー退室処理
        /// </summary>
        private void ExitPDFObject()
        {
            //テクスチャの削除
            pdfTextureManager_.Clear();

            //サムネイルたちの削除
            pdfThumbnailCacheManager_.Clear();

            //ダウンロード予約
            newDownloadReserveList_.Clear();

            //サムネイルのダウンロード予約を削除
            pdfDownloadThumbnailReserveList_.Clear();

            //読込予約の削除
            loadReservePDF_.Clear();
            nowLoadingPDF_.Clear();

            //ビュワー閲覧の削除
            reserveViewerDestroy_ = false;
            usingPDFViewer_ = null;
            popup = null;
        }

        /// <summary>
        /// PDFのファイルのロードのコルーチン
        /// </summary>
        /// <param name="bank">PDF情報のデータ</param>
        /// <param name="fileName"> ファイル名</param>
        /// <param name="bankassign">PDF格納位置のアサイン</param>
        /// <param name="page">ページ番号</param>
        private void StartPDFLoadCoroutine(IW_PDFBank bank, string fileName, int bankassign, int page)
        {
            foreach (PDFLoadContext context in pdfLoadingList_)
            {
                if (context.loadBankAssign_ == bankassign)
                {
                    Debug.Log("このバンクはロード中です" + bankassign);
                    return;
                }
            }

            loadBankAssign_ = bankassign;
            loadPage = page;
            var newContext = new PDFLoadContext();
            newContext.loadBankAssign_ = bankassign;
            newContext.loadPage = page;
            pdfLoadingList_.Add(newContext);
            var pdfFileName = Path.GetFileNameWithoutExtension(bank.PDFList_[bankassign].fileName_);
            pdfFileName += ".pdf";
            newContext.pdfLoadCoroutine_ = StartCoroutine(PDFFileLoadCoroutine(pdfFileName));
        }

        /// <summary>
        /// PDFファイルを読み込むコルーチン
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>何らかの返却値</returns>
        private IEnumerator PDFFileLoadCoroutine(string fileName)
        {
            loadsemaphore = false;

            //ファイルロードを行う
            Core.Utility.SingletonMonoBehaviour<IW_Bridge>.Instance.GetLoader().StartLoad(fileName, IW_PDFBank.DeployPDFFilePath, DoneDelegate);

            if (!loadsemaphore)
            {
                yield return null;
            }
        }

        /// <summary>
        /// ロードの終了合図
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="result">処理結果</param>
        /// <param name="reason">処理の理由</param>
        /// <param name="seqId">シーケンシャルなID</param>
        /// <param name="context">コンテキスト</param>
        static public void DoneDelegate(string fileName, string filePath, byte[] result, ThreadFileLoader.Reason reason, ulong seqId, CallbackContext context)
        {
            loadsemaphore = true;
        }

        /// <summary>
        /// PDFをディスプレイパラメータに適用
        /// </summary>
        /// <param name="pdfDocument">PDF表示枠管理のデータ</param>
        /// <param name="display">PDF表示管理者のデータ</param>
        /// <param name="bankPos">PDF格納位置管理</param>
        /// <param name="page">ページ番号</param>
        private void ApplyPDF(PDFDocument pdfDocument, IW_PDFDisplay display, int bankPos, int page)
        {
            var isDisplayed = display.IsDisplayed();
            var viewerBank = display.CurrentPDF();
            var viewerPage = display.CurrentPage();

            //新しいテクスチャの作成
            Texture2D newTexture = pdfTextureManager_.Regist(pdfDocument, bankPos, page,
                display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.AutoDelete : PDFTextureManager.TexturePosition.DeleteType.NoDelete);
            for (int targetId = 0; targetId < display.GetDisplayTargetList().Count; targetId++)
            {
                var targetData = display.GetDisplayTargetList()[targetId];
                if (targetData.displayMesh_ != null)
                {
                    //テクスチャの貼り付け
                    string texName = targetData.displayMeshTextureName_;
                    if (texName != "" && targetData.displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(texName))
                    {
                        var prevTex = targetData.displayMesh_.GetComponent<MeshRenderer>().material.GetTexture(texName);
                        targetData.displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(texName, newTexture);
                    }
                    else
                    {
                        var prevTex = targetData.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
                        targetData.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = newTexture;
                    }

                    if (display.IsThumbnail)
                    {
                        Vector3 parentScale = targetData.displayMesh_.transform.parent == null ? Vector3.one : targetData.displayMesh_.transform.parent.lossyScale;
                        Vector3 revParentScale = new Vector3(parentScale.x == 0 ? 0 : 1 / parentScale.x, parentScale.y == 0 ? 0 : 1 / parentScale.y, parentScale.z == 0 ? 0 : 1 / parentScale.z);
                        Vector3 initScale = targetData.displayMesh_.transform.lossyScale;
                        var initData = display.GetInitTargetData(targetId);
                        if (initData != null)
                        {
                            initScale = initData.initLossyScale_;
                        }

                        var rate = newTexture.height > newTexture.width ? ((float)newTexture.width / newTexture.height) : ((float)newTexture.height / newTexture.width);
                        Vector3 thumbScale = newTexture.height > newTexture.width ? new Vector3(rate, 1, 1) : new Vector3(1, rate, 1);
                        targetData.displayMesh_.transform.localScale = new Vector3(thumbScale.x * initScale.x * revParentScale.x,
                            thumbScale.y * initScale.y * revParentScale.y, thumbScale.z * initScale.z * revParentScale.z);
                    }
                }

                if (targetData.displaySprite_ != null)
                {
                    var prevTex = targetData.displaySprite_.sprite;
                    Texture2D tex = newTexture;
                    if (tex == null)
                    {
                        return;
                    }
                    targetData.displaySprite_.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    //スプライトのサイズを実寸相当と合わせる
                    Vector2 spriteResize = Vector2.one;

                    if (targetData.spriteSizeReferenceMesh_ != null)
                    {
                        float tmpRes = GetScaleByMesh(new Vector2(tex.width, tex.height), targetData.spriteSizeReferenceMesh_.gameObject);
                        spriteResize.x = spriteResize.y = tmpRes;
                    }
                    else if (targetData.displaySpriteSizeDirect_.x != 0 || targetData.displaySpriteSizeDirect_.y != 0)
                    {
                        spriteResize = targetData.displaySpriteSizeDirect_;
                    }

                    targetData.displaySprite_.transform.localScale = new Vector3(spriteResize.x, spriteResize.y, 1);
                }
            }

            if (isDisplayed)
            {
                pdfTextureManager_.Unegist(display.GetBankIndex(viewerBank), viewerPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.AutoDelete : PDFTextureManager.TexturePosition.DeleteType.NoDelete);
            }

        }
        /// <summary>
        /// テクスチャをメッシュに良い感じに格納する
        /// </summary>
        /// <param name="newTex">テクスチャデータ</param>
        /// <param name="display">表示管理オブジェクト</param>
        public void ApplyTextureMesh(Texture2D newTex, IW_PDFDisplay display)
        {
            var isDisplayed = display.IsDisplayed();
            var viewerBank = display.CurrentPDF();
            var viewerPage = display.CurrentPage();

            for (int targetId = 0; targetId < display.GetDisplayTargetList().Count; targetId++)
            {
                var targetData = display.GetDisplayTargetList()[targetId];
                if (targetData.displayMesh_ != null)
                {
                    //テクスチャの貼り付け
                    string texName = targetData.displayMeshTextureName_;
                    if (texName != "" && targetData.displayMesh_.GetComponent<MeshRenderer>().material.HasProperty(texName))
                    {
                        var prevTex = targetData.displayMesh_.GetComponent<MeshRenderer>().material.GetTexture(texName);
                        targetData.displayMesh_.GetComponent<MeshRenderer>().material.SetTexture(texName, newTex);
                    }
                    else
                    {
                        var prevTex = targetData.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
                        targetData.displayMesh_.GetComponent<MeshRenderer>().material.mainTexture = newTex;
                    }

                    if (display.IsThumbnail)
                    {
                        Vector3 parentScale = targetData.displayMesh_.transform.parent == null ? Vector3.one : targetData.displayMesh_.transform.parent.lossyScale;
                        Vector3 revParentScale = new Vector3(parentScale.x == 0 ? 0 : 1 / parentScale.x, parentScale.y == 0 ? 0 : 1 / parentScale.y, parentScale.z == 0 ? 0 : 1 / parentScale.z);
                        Vector3 initScale = targetData.displayMesh_.transform.lossyScale;
                        var initData = display.GetInitTargetData(targetId);
                        if (initData != null)
                        {
                            initScale = initData.initLossyScale_;
                        }

                        //テクスチャメッシュの大きさ調整
                        var rate = newTex.height > newTex.width ? ((float)newTex.width / newTex.height) : ((float)newTex.height / newTex.width);
                        Vector3 thumbScale = newTex.height > newTex.width ? new Vector3(rate, 1, 1) : new Vector3(1, rate, 1);
                        targetData.displayMesh_.transform.localScale = new Vector3(thumbScale.x * initScale.x * revParentScale.x,
            thumbScale.y * initScale.y * revParentScale.y, thumbScale.z * initScale.z * revParentScale.z);
                    }
                }

                //表示物にSpriteがあったらそちらにも貼り付け
                if (targetData.displaySprite_ != null)
                {
                    var prevTex = targetData.displaySprite_.sprite;
                    Texture2D tex = newTex;
                    if (tex == null)
                    {
                        return;
                    }
                    //UI用オブジェクトにスプライトのサイズを調整して貼り付ける
                    targetData.displaySprite_.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    //スプライトのサイズを実寸相当と合わせる
                    Vector2 spriteResize = Vector2.one;

                    //参照物が付いている場合で実測相当を地声する場合にはそちらを使用して処理
                    if (targetData.spriteSizeReferenceMesh_ != null)
                    {
                        float tmpRes = GetScaleByMesh(new Vector2(tex.width, tex.height), targetData.spriteSizeReferenceMesh_.gameObject);
                        spriteResize.x = spriteResize.y = tmpRes;
                    }
                    else if (!(targetData.displaySpriteSizeDirect_.x == 0 && targetData.displaySpriteSizeDirect_.y == 0))//ない場合で、実数が一応指定されていたらそちらにする
                    {
                        spriteResize = targetData.displaySpriteSizeDirect_;
                    }

                    targetData.displaySprite_.transform.localScale = new Vector3(spriteResize.x, spriteResize.y, 1);
                }
            }
            if (isDisplayed)
            {
                pdfTextureManager_.Unegist(display.GetBankIndex(viewerBank), viewerPage, display.IsThumbnail ? PDFTextureManager.TexturePosition.DeleteType.AutoDelete : PDFTextureManager.TexturePosition.DeleteType.NoDelete);
            }

        }
    }

}
