/*
 * Shows one content viewer (PDF, image, shared camera or PDF book), chosen by
 * ContentParam.contentType, and blocks movement control while open by adding a key to
 * MoveController's stacker. Each viewer gets ShareContentClose as its close action; it removes the
 * key, closes the popup and unloads that viewer's resources, and OnDestroy removes the key again.
 * Initialize must be called after the popup is opened, because SetupUI reads the stored param.
 */
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Device;
using Delta.Ui.Common;
using Delta.VtClient.Gimmick;
using UnityEngine;

namespace Delta.Ui.GameMenu.ShareContent {
public class ShareContentPopup : PopupBase
{
    [SerializeField]
    private List<GameObject>    contentList_;

    private PdfContentViewer        pdfContentViewer_;
    private ImageContentViewer      imageContentViewer_;
    private ShareCameraContentViewer shareCameraContentViewer_;
    private ShareContentManager.ContentParam  curContentParam_;
    private PdfBookContentViewer pdfBookContentViewer_;


    public PdfContentViewer PdfContentViewer
    {
        get { return pdfContentViewer_; }
    }

    public ShareCameraContentViewer    ShareCameraContentViewer
    {
        get { return shareCameraContentViewer_; }
    }




    public void Initialize(ShareContentManager.ContentParam contentParam)
    {
        curContentParam_ = contentParam;
        SetupUI();
    }

    public void SetupUI()
    {
        // The list is indexed by type minus one, for example ShareCamera (3) picks element 2, so
        // contentList_ must follow the ContentType order.
        GameObject showContent = contentList_[(int)curContentParam_.contentType - 1];

        // Only the selected viewer stays active, so earlier viewers are hidden when the popup is
        // reused.
        foreach (var content in contentList_)
        {
            if (content == showContent)
            {
                content.SetActive(true);
            }
            else
            {
                content.SetActive(false);
            }
        }

        // The key is removed both in ShareContentClose and in OnDestroy, so removal can run twice
        // for one popup.
        MoveController.Instance.EnableControlStacker.Add("ShareContentsPopup");
        
        switch (curContentParam_.contentType)
        {
            case ShareContentManager.ContentType.Pdf:
                {
                    pdfContentViewer_ = showContent.GetComponent<PdfContentViewer>();
                    pdfContentViewer_.Initialize(curContentParam_.uiType, curContentParam_.pdfParam, curContentParam_.screenParam, curContentParam_.rayPointerParam, ShareContentClose);

                }
                break;
            case ShareContentManager.ContentType.Image:
                {
                    imageContentViewer_ = showContent.GetComponent<ImageContentViewer>();
                    imageContentViewer_.Initialize(curContentParam_.imageParam.image, ShareContentClose);
                }
                break;
            case ShareContentManager.ContentType.ShareCamera:
                {
                    shareCameraContentViewer_ = showContent.GetComponent<ShareCameraContentViewer>();
                    string watchGimmickName = ShareContentManager.Instance.curWatchGimmickName;
                    shareCameraContentViewer_.Initialize(watchGimmickName, ShareContentClose);
                }
                break;
            case ShareContentManager.ContentType.PdfBook:
                {
                    pdfBookContentViewer_ = showContent.GetComponent<PdfBookContentViewer>();
                    pdfBookContentViewer_.Initialize(curContentParam_.PdfBookParam, ShareContentClose);
                }
                break;
        }
    }


    private void ShareContentClose()
    {
        MoveController.Instance.EnableControlStacker.Remove("ShareContentsPopup");

        switch (curContentParam_.contentType)
        {
            case ShareContentManager.ContentType.Pdf:
                // A PDF closed during an active share brings up the restart panel, and the manager
                // drops its popup reference so that the share can be reopened from the stored
                // param.
                if(ShareContentManager.Instance.IsSharing())
                {
                    ShareContentManager.Instance.ShareRestartView();
                    Close(() =>
                    {
                        // Resources are released and the full-screen display is cleared inside the
                        // close callback, after the popup has finished closing.
                        pdfContentViewer_.UnloadResources();
                        IW_BridgeGimmick.instance.pdfFull_current.display = null;
                    });
                }
                else
                {
                    Close(() =>
                    {
                        pdfContentViewer_.UnloadResources();
                        IW_BridgeGimmick.instance.pdfFull_current.display = null;
                    });
                }
                break;
            case ShareContentManager.ContentType.Image:
                {
                    Close(() =>
                    {
                        imageContentViewer_.UnloadResources();
                    });
                }
                break;
            case ShareContentManager.ContentType.ShareCamera:
                {
                    Close(() =>
                    {
                    });
                }
                break;
            case ShareContentManager.ContentType.PdfBook:
                {
                    Close(() =>
                    {
                        // Turns off the reading animation parameter and destroys the book object
                        // before the viewer unloads its resources.
                        UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.ReadingParam, false);
                        IW_BridgeGimmick.instance.DestroyPikeBook();
                        pdfBookContentViewer_.UnloadResources();
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Covers closes that bypass ShareContentClose, such as the manager calling Close directly when
    /// a share stops.
    /// </summary>
    private void OnDestroy()
    {
        MoveController.Instance.EnableControlStacker.Remove("ShareContentsPopup");
    }
}
}
