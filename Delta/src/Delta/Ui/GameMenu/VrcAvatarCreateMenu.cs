/*
 * Runs a Unity menu that turns a user's photo into a VRC avatar in four steps: pick an image, pan,
 * scale and rotate it behind a mask, then capture that screen region to a JPEG. Next the user
 * picks gender, hair and clothes, starts a load through VrcAvatarLoadManager, previews the result
 * and confirms it to the server. Progress is kept in currentSteps and the shared vrcAvatarInfo
 * record. That record is saved to JSON under persistentDataPath after most changes, so a later
 * Open can resume at the loading or parameter step. The save paths are set only in Start, so
 * Initialize, Open and the save helpers rely on Start having run first.
 */
using System;
using System.Collections;
using System.IO;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Utility;
using Delta.Vrc.VrcSdk;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Shows one of the panels imageSelect, setVrcParameter and avatarConfirmation at a time,
    /// according to currentSteps. Only Open, Next, OnButtonBack and the failure callback in
    /// AvatarDelegate change currentSteps.
    /// </summary>
    public class VrcAvatarCreateMenu : MenuSingleton<VrcAvatarCreateMenu>
    {
        /// <summary>
        /// Activated first in Open and deactivated last in Close.
        /// </summary>
        [SerializeField] private GameObject root;
        /// <summary>
        /// imageMask is hidden only while SaveImage captures the screen, and shown again right
        /// after the capture.
        /// </summary>
        [SerializeField] private GameObject imageSelect, imageMask;
        [SerializeField] private GameObject setVrcParameter;
        /// <summary>
        /// In each pair exactly one object is active. OnParameterChange shows the A "Select" object
        /// when Gender is "M" and the B "Select" object otherwise.
        /// </summary>
        [SerializeField] private GameObject buttonTypeANormal, buttonTypeASelect;
        [SerializeField] private GameObject buttonTypeBNormal, buttonTypeBSelect;
        [SerializeField] private GameObject avatarConfirmation;
        /// <summary>
        /// Interactable only while imagePreview holds a texture, so the parameter step can't be
        /// reached without a loaded photo.
        /// </summary>
        [SerializeField] private Button buttonToSetParameter;
        [SerializeField] private Button buttonImageMoveUp, buttonImageMoveDown;
        [SerializeField] private Button buttonImageMoveLeft, buttonImageMoveRight;
        [SerializeField] private Button buttonPositionReset;
        [SerializeField] private Button buttonScaleMinus, buttonScalePlus, buttonScaleReset;
        [SerializeField] private Button buttonRotationMinus, buttonRotationPlus, buttonRotationReset;
        /// <summary>
        /// scaleSlider sets the preview's x and y scale through OnSliderScaleValueChange, and
        /// rotateSlider sets its z rotation in degrees through OnSliderRotateValueChange.
        /// </summary>
        [SerializeField] private Slider scaleSlider, rotateSlider;
        [SerializeField] private Text textSelectImage, textScaleValue, textRotateValue;
        [SerializeField] private RawImage imagePreview, avatarPreview;
        [SerializeField] private Transform previewAvatarFocus;
        /// <summary>
        /// SaveImage uses its world position as the lower-left corner of the crop, and its rect
        /// size times lossyScale as the crop size in screen pixels.
        /// </summary>
        [SerializeField] private RectTransform imageTrimmingRange;
        /// <summary>
        /// SaveVrcAvatarThumbnailImage uses its anchoredPosition and rect size directly as a pixel
        /// block inside avatarPreview's texture.
        /// </summary>
        [SerializeField] private RectTransform avatarThumbnailRange;

        /// <summary>
        /// Initialize passes these to SetUITexts together with the enum's names, so the array order
        /// must follow that enum.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_VRC_AVATAR_CREATE_MENU))]
        private Text[] localizeTexts;
        
        private const string PLAYER_LAYER = "Delta_Player";
        private const string PLAYER_LOCAL_LAYER = "Delta_PlayerLocal";
        
        /// <summary>
        /// Distance in the preview's local units that each arrow-button press moves the image.
        /// </summary>
        private const int ImageMoveDistance = 10;
        
        private const int AvatarCreateCountMax = 2;

        /// <summary>
        /// Codes written into vrcAvatarInfo.Hair and Clothes. Each gender has two hair and two
        /// cloth choices, and the 01 codes are the defaults used by OnButtonTypeA/B and by every
        /// reset of the record.
        /// </summary>
        private const string MaleHair01 = "H21";
        private const string MaleHair02 = "H40";
        private const string MaleCloth01 = "C3";
        private const string MaleCloth02 = "C7";

        private const string FemaleHair01 = "H27";
        private const string FemaleHair02 = "H52";
        private const string FemaleCloth01 = "C5";
        private const string FemaleCloth02 = "C10";
        
        /// <summary>
        /// Cast to an int to index avatarPreviewImages, so its eight values must stay in the same
        /// order as that array's entries.
        /// </summary>
        private enum AvatarPreviewType
        {
            MaleHair01Cloth01,
            MaleHair01Cloth02,
            MaleHair02Cloth01,
            MaleHair02Cloth02,
            FemaleHair01Cloth01,
            FemaleHair01Cloth02,
            FemaleHair02Cloth01,
            FemaleHair02Cloth02
        }

        /// <summary>
        /// Cast to an int to index each four-entry button image array in OnParameterChange.
        /// </summary>
        private enum ButtonState
        {
            MaleNormal,
            MaleSelected,
            FemaleNormal,
            FemaleSelected
        }
        
        /// <summary>
        /// Steps in the order Next moves through them; OnButtonBack steps back only from
        /// SetParameter and ConfirmAvatar.
        /// </summary>
        private enum VrcAvatarCreateSteps
        {
            SelectImage,
            SetParameter,
            LoadingAvatar,
            ConfirmAvatar
        }
        /// <summary>
        /// The sizes here are only initial values; the entries set in the Inspector must follow
        /// AvatarPreviewType and ButtonState order, because OnParameterChange indexes them by those
        /// enums.
        /// </summary>
        [SerializeField] private Image[] avatarPreviewImages = new Image[8];
        [SerializeField] private Image[] buttonHair01Images = new Image[4];
        [SerializeField] private Image[] buttonHair02Images = new Image[4];
        [SerializeField] private Image[] buttonCloth01Images = new Image[4];
        [SerializeField] private Image[] buttonCloth02Images = new Image[4];
        
        /// <summary>
        /// Open recomputes this from the saved record each time, so its value between Close and
        /// Open is not relied on.
        /// </summary>
        private VrcAvatarCreateSteps currentSteps = VrcAvatarCreateSteps.SelectImage;

        /// <summary>
        /// Limits the file browser to PNG and JPEG files.
        /// </summary>
        private readonly ExtensionFilter[] imageExtensionFilters = { new ExtensionFilter("Image Files", "png", "jpg", "jpeg") };
        
        /// <summary>
        /// Set in Start. The same JSON file is read in Open and in AvatarDelegate and written by
        /// SaveVrcAvatarInfoToLocal.
        /// </summary>
        [HideInInspector] public string vrcAvatarCreateInfosSavePath;
        /// <summary>
        /// SaveImage overwrites this file with each capture and stores the path in
        /// vrcAvatarInfo.ImageFilePath.
        /// </summary>
        private string vrcAvatarCreateImagePath;
        [HideInInspector] public string vrcAvatarThumbnailImagePath;

        /// <summary>
        /// Working record shared by every step. It is first assigned in Initialize's callback,
        /// changed by the buttons, and sent to the server by CreateVrcAccount and ApplyAvatar.
        /// </summary>
        private VrcAvatarInfo vrcAvatarInfo;
        /// <summary>
        /// Loaded avatar instance parented under previewAvatarFocus. It is destroyed before being
        /// replaced, in Close, and whenever the record is reset.
        /// </summary>
        private GameObject vrcAvatarObject;
        
        /// <summary>
        /// Loading popup opened together with each StartLoad call; its close callback is Next.
        /// </summary>
        private PopupVrcAvatarCreating popupVrcAvatarCreating;
        /// <summary>
        /// Assigned to the Animator of every successfully loaded avatar.
        /// </summary>
        [SerializeField] private RuntimeAnimatorController animatorController;
        private GameObject statusWindow = null;


        /// <summary>
        /// All three paths sit under persistentDataPath, so the saved record and images remain
        /// between sessions.
        /// </summary>
        private void Start()
        {
            vrcAvatarCreateInfosSavePath = Application.persistentDataPath + "/VrcAvatarCreateInfos.json";
            vrcAvatarThumbnailImagePath = Application.persistentDataPath + "/VrcAvatarThumbnail.jpg";
            vrcAvatarCreateImagePath = Application.persistentDataPath + "/avatar_create_image.jpg";
        }

        /// <summary>
        /// Open runs only inside the container callback, so vrcAvatarInfo is assigned before Open
        /// reads and fills it from the local JSON.
        /// </summary>
        public void Initialize()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts,
                Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_VRC_AVATAR_CREATE_MENU)));

            // The chained assignment keeps the imagePosition and imageScale fields equal to the
            // transform, since dragging and the arrow buttons add to these fields and then copy
            // them back.
            imagePreview.rectTransform.localPosition = imagePosition = Vector3.zero;
            imagePreview.rectTransform.localScale = imageScale = Vector3.one;
            
            VrcAvatarInfoContainer.GetVrcAvatarInfoByCharacterId(info =>
            {
                vrcAvatarInfo = info;

                // An empty VrcId means no account exists yet. The account is created before Open,
                // and if the mail is empty Open still runs with VrcId left empty.
                if (string.IsNullOrEmpty(vrcAvatarInfo.VrcId))
                {
                    CreateVrcAccount();
                }

                Open();
            });
        }

        /// <summary>
        /// Registers an account with the user's login mail and stores the returned id. It then
        /// pushes the record to the server with no callback and also saves it locally.
        /// </summary>
        private void CreateVrcAccount()
        {
            var mail = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountMail;

            if (string.IsNullOrEmpty(mail))
            {
                Debug.LogError($"VrcAvatarCreateMenu.CreateVrcAccout - mail is empty.");
                return;
            }

            vrcAvatarInfo.VrcId = SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.avatarLoader.CreateVrcAccount(mail);
            
            VrcAvatarInfoContainer.UpdateVrcAvatarInfo(vrcAvatarInfo, null);

            SaveVrcAvatarInfoToLocal(vrcAvatarInfo);
        }

        /// <summary>
        /// Writes the whole record. It runs after nearly every change so that a later Open resumes
        /// at the furthest step reached.
        /// </summary>
        public void SaveVrcAvatarInfoToLocal(VrcAvatarInfo info)
        {
            JsonUtilityExtensions.SaveToJson(info, vrcAvatarCreateInfosSavePath, false);
        }

        /// <summary>
        /// Local JSON values override the server record, except VrcId. The start step is then
        /// chosen in this order: a RelationId resumes loading, else an ImageFilePath resumes the
        /// parameter step, else image selection.
        /// </summary>
        public override void Open()
        {
            root.SetActive(true);

            // Null when no file exists yet; the server values then stand unchanged.
            var localInfo = JsonUtilityExtensions.LoadFromJsonData<VrcAvatarInfo>(vrcAvatarCreateInfosSavePath, false);

            if (localInfo != null)
            {
                vrcAvatarInfo.RelationId = localInfo.RelationId;
                vrcAvatarInfo.Gender = localInfo.Gender;
                vrcAvatarInfo.Clothes = localInfo.Clothes;
                vrcAvatarInfo.Hair = localInfo.Hair;
                vrcAvatarInfo.VrcFileName = localInfo.VrcFileName;
                vrcAvatarInfo.ImageFilePath = localInfo.ImageFilePath;
            }

            // A RelationId means an avatar was already generated but not yet applied. It is
            // reloaded, and a successful load moves on to ConfirmAvatar.
            if (!string.IsNullOrEmpty(vrcAvatarInfo.RelationId))
            {
                currentSteps = VrcAvatarCreateSteps.LoadingAvatar;

                setVrcParameter.SetActive(true);
                
                SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcAvatarInfo, AvatarDelegate, null);
                
                popupVrcAvatarCreating = (PopupVrcAvatarCreating)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/VrcAvatarCreating", false, false);

                popupVrcAvatarCreating.Initialize(() =>
                {
                    Next();
                });

                return;
            }

            if (!string.IsNullOrEmpty(vrcAvatarInfo.ImageFilePath))
            {
                currentSteps = VrcAvatarCreateSteps.SetParameter;

                setVrcParameter.SetActive(true);

                // An empty Gender is replaced by the male defaults through OnButtonTypeA, which
                // also refreshes the buttons and saves.
                if (vrcAvatarInfo.Gender == "")
                {
                    Debug.LogError("VrcAvatarCreateMenu.Open - Gender is empty.");
                    OnButtonTypeA();
                }

                // Redraws the buttons and preview images from the saved choices and saves the
                // record again.
                OnParameterChange();
                return;
            }

            // No photo and no generated avatar are saved, so the flow starts from the beginning.
            currentSteps = VrcAvatarCreateSteps.SelectImage;

            imageSelect.SetActive(true);
        }

        /// <summary>
        /// Neither currentSteps nor vrcAvatarInfo is reset here. The next Open rebuilds the step
        /// from the saved JSON.
        /// </summary>
        public override void Close()
        {
            if (vrcAvatarObject != null)
            {
                Destroy(vrcAvatarObject);
            }

            imageSelect.SetActive(false);
            setVrcParameter.SetActive(false);
            avatarConfirmation.SetActive(false);

            // Passing null clears the photo, resets position, scale and sliders, and disables and
            // hides the editing controls.
            SetImageEditActive(null);

            root.SetActive(false);
        }

        /// <summary>
        /// Advances one step. Only SelectImage and LoadingAvatar switch panels, and ConfirmAvatar
        /// is a no-op, so extra calls at the end are harmless.
        /// </summary>
        private void Next()
        {
            switch (currentSteps)
            {
                case VrcAvatarCreateSteps.SelectImage:

                    imageSelect.SetActive(false);
                    setVrcParameter.SetActive(true);

                    // Defaults are applied only when no gender is saved, so returning from the
                    // image step keeps earlier choices.
                    if (string.IsNullOrEmpty(vrcAvatarInfo.Gender))
                    {
                        vrcAvatarInfo.Gender = "M";
                        vrcAvatarInfo.Hair = MaleHair01;
                        vrcAvatarInfo.Clothes = MaleCloth01;
                    }

                    OnParameterChange();
                    
                    currentSteps = VrcAvatarCreateSteps.SetParameter;

                    break;
                case VrcAvatarCreateSteps.SetParameter:

                    // Only the step changes; the parameter panel stays visible while the avatar
                    // loads.
                    currentSteps = VrcAvatarCreateSteps.LoadingAvatar;

                    break;
                case VrcAvatarCreateSteps.LoadingAvatar:

                    // Reached once a load succeeds, replacing the parameter panel with the
                    // confirmation panel.
                    setVrcParameter.SetActive(false);
                    avatarConfirmation.SetActive(true);
                    
                    currentSteps = VrcAvatarCreateSteps.ConfirmAvatar;
                    
                    break;
                case VrcAvatarCreateSteps.ConfirmAvatar:

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Back is ignored during SelectImage and LoadingAvatar. From SetParameter it returns to
        /// image selection with the record kept. From ConfirmAvatar it discards the generated
        /// avatar and resets the record.
        /// </summary>
        public void OnButtonBack()
        {
            switch (currentSteps)
            {
                case VrcAvatarCreateSteps.SelectImage:

                    break;
                case VrcAvatarCreateSteps.SetParameter:

                    setVrcParameter.SetActive(false);
                    imageSelect.SetActive(true);

                    currentSteps = VrcAvatarCreateSteps.SelectImage;

                    break;
                case VrcAvatarCreateSteps.LoadingAvatar:

                    break;
                case VrcAvatarCreateSteps.ConfirmAvatar:

                    // The preview avatar is destroyed so a new generation starts with an empty
                    // preview.
                    if (vrcAvatarObject != null)
                    {
                        Destroy(vrcAvatarObject);
                    }

                    vrcAvatarInfo.VrcId = vrcAvatarInfo.VrcId;
                    // Clearing RelationId and ImageFilePath in the saved file makes the next Open
                    // start at SelectImage; VrcId is kept, so no new account is created.
                    vrcAvatarInfo.RelationId = "";
                    vrcAvatarInfo.Gender = "M";
                    vrcAvatarInfo.Clothes = MaleCloth01;
                    vrcAvatarInfo.Hair = MaleHair01;
                    vrcAvatarInfo.VrcFileName = "";
                    vrcAvatarInfo.ImageFilePath = "";
                    SaveVrcAvatarInfoToLocal(vrcAvatarInfo);

                    avatarConfirmation.SetActive(false);
                    imageSelect.SetActive(true);

                    currentSteps = VrcAvatarCreateSteps.SelectImage;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Asks for confirmation before closing. A second line of body text is added when the user
        /// has no created VRC avatar yet. OK calls Close and Cancel does nothing.
        /// </summary>
        public void OnButtonClose()
        {
            ((Common2ButtonPopup)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false))
                ?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_close_body_1") +
                    ((SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo == null)
                        ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_close_body_2")
                        : ""),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), Close, true, "se_common_ok")
                    ,
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
        }

        /// <summary>
        /// An information popup comes first; its second callback opens the native single-file
        /// dialog asynchronously.
        /// </summary>
        public void OnButtonSelectImage()
        {
            var windowsSelect = (PopupVrcInformation)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/VrcInformation", true, false);
            windowsSelect.Initialize(null, () =>
            {
                StandaloneFileBrowser.OpenFilePanelAsync("Select Photo", "", imageExtensionFilters, false,
                    paths =>
                    {
                        // A cancelled dialog gives an empty array, which leaves the current image
                        // unchanged.
                        if (paths.Length == 0)
                        {
                            return;
                        }

                        StartCoroutine(LoadImage(paths[0]));
                    });
            }, true);
        }

        /// <summary>
        /// Reads the local file through WWW with a file URL. On any error it exits silently,
        /// leaving the previous image and controls as they were.
        /// </summary>
        private IEnumerator LoadImage(string path)
        {
            var www = new WWW("file:///" + path);

            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                yield break;
            }

            // Sizing the RawImage to the texture's pixel size makes scale 1 show the photo with
            // one local unit per texture pixel.
            imagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(www.texture.width, www.texture.height);
            SetImageEditActive(www.texture);
        }

        /// <summary>
        /// A null texture clears the editor and a non-null one enables it. Either way position,
        /// scale and both sliders are reset first, so a new photo never inherits the previous one's
        /// placement.
        /// </summary>
        private void SetImageEditActive(Texture2D texture)
        {
            imagePreview.rectTransform.localPosition = imagePosition = Vector3.zero;
            imagePreview.rectTransform.localScale = imageScale = Vector3.one;

            OnButtonScaleReset();
            OnButtonRotateReset();
            imagePreview.texture = texture;

            // This single flag drives the upload label, every control's interactable state and the
            // arrow buttons' visibility.
            bool active = texture != null;

            textSelectImage.text =
                active
                    ? Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_image_reupload")
                    : Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_image_upload");

            buttonToSetParameter.interactable = active;

            scaleSlider.interactable = active;
            rotateSlider.interactable = active;

            buttonScaleMinus.interactable = active;
            buttonScalePlus.interactable = active;
            buttonScaleReset.interactable = active;

            buttonRotationMinus.interactable = active;
            buttonRotationPlus.interactable = active;
            buttonRotationReset.interactable = active;

            buttonImageMoveUp.interactable = active;
            buttonImageMoveDown.interactable = active;
            buttonImageMoveLeft.interactable = active;
            buttonImageMoveRight.interactable = active;
            buttonPositionReset.interactable = active;

            // The arrow buttons are hidden entirely without a photo, not only disabled.
            buttonImageMoveUp.gameObject.SetActive(active);
            buttonImageMoveDown.gameObject.SetActive(active);
            buttonImageMoveLeft.gameObject.SetActive(active);
            buttonImageMoveRight.gameObject.SetActive(active);
        }

        /// <summary>
        /// Only the x and y components are used, so mixing the Vector2 and Vector3 fields in the
        /// drag math drops nothing.
        /// </summary>
        private Vector2 mouseLastPos;
        private Vector3 mouseCurrentPos;
        private Vector3 imagePosition;
        private Vector3 imageScale;
        private bool isDragging;
        
        /// <summary>
        /// Must fire before OnDrag, so the first drag delta is measured from the press point rather
        /// than from an earlier drag.
        /// </summary>
        public void OnBeginDrag()
        {
            mouseLastPos = UnityEngine.Input.mousePosition;
        }
        
        /// <summary>
        /// Adds the pointer's screen-pixel movement to imagePosition. For example, moving from
        /// (100, 200) to (130, 190) shifts the image by +30 in x and -10 in y.
        /// </summary>
        public void OnDrag()
        {
            if (imagePreview.texture == null)
            {
                return;
            }

            mouseCurrentPos = UnityEngine.Input.mousePosition;

            imagePosition.x += mouseCurrentPos.x - mouseLastPos.x;
            imagePosition.y += mouseCurrentPos.y - mouseLastPos.y;

            // Storing the current point makes the next delta incremental instead of accumulating
            // from the drag start.
            mouseLastPos = mouseCurrentPos;

            imagePreview.rectTransform.localPosition = imagePosition;
        }

        /// <summary>
        /// A positive vertical scroll zooms in by one slider step; any other value, including 0,
        /// zooms out.
        /// </summary>
        public void OnScroll()
        {
            if (imagePreview.texture == null)
            {
                return;
            }

            if (UnityEngine.Input.mouseScrollDelta.y > 0)
            {
                OnButtonScalePlus();
                return;
            }

            OnButtonScaleMinus();
        }

        /// <summary>
        /// These do not check for a texture; SetImageEditActive hides and disables them whenever
        /// there is none.
        /// </summary>
        public void OnButtonImageMoveUp()
        {
            imagePosition.y += ImageMoveDistance;
            imagePreview.rectTransform.localPosition = imagePosition;
        }

        public void OnButtonImageMoveDown()
        {
            imagePosition.y -= ImageMoveDistance;
            imagePreview.rectTransform.localPosition = imagePosition;
        }

        public void OnButtonImageMoveLeft()
        {
            imagePosition.x -= ImageMoveDistance;
            imagePreview.rectTransform.localPosition = imagePosition;
        }

        public void OnButtonImageMoveRight()
        {
            imagePosition.x += ImageMoveDistance;
            imagePreview.rectTransform.localPosition = imagePosition;
        }

        /// <summary>
        /// Resets only the position; scale and rotation keep their slider values.
        /// </summary>
        public void OnButtonPositionReset()
        {
            imagePreview.rectTransform.localPosition = imagePosition = Vector3.zero;
        }

        /// <summary>
        /// Steps by 0.1 and clamps to the slider's own range. The slider's change handler then
        /// applies the new scale.
        /// </summary>
        public void OnButtonScaleMinus()
        {
            scaleSlider.value = Mathf.Clamp(scaleSlider.value - 0.1f, scaleSlider.minValue,
                scaleSlider.maxValue);
        }

        public void OnButtonScalePlus()
        {
            scaleSlider.value = Mathf.Clamp(scaleSlider.value + 0.1f, scaleSlider.minValue,
                scaleSlider.maxValue);
        }

        /// <summary>
        /// 1 is the unscaled size that SetImageEditActive also writes into imageScale.
        /// </summary>
        public void OnButtonScaleReset()
        {
            scaleSlider.value = 1f;
        }

        /// <summary>
        /// A value of 1.5 shows "150%"; the cast truncates rather than rounds. The z scale stays at
        /// the 1 set when the image was reset.
        /// </summary>
        public void OnSliderScaleValueChange()
        {
            textScaleValue.text = (int)(scaleSlider.value * 100f) + "%";
            imageScale.x = scaleSlider.value;
            imageScale.y = scaleSlider.value;
            imagePreview.rectTransform.localScale = imageScale;
        }

        /// <summary>
        /// Steps by one degree, clamped to the slider's range.
        /// </summary>
        public void OnButtonRotateMinus()
        {
            rotateSlider.value =
                Mathf.Clamp(rotateSlider.value - 1f, rotateSlider.minValue, rotateSlider.maxValue);
        }

        public void OnButtonRotatePlus()
        {
            rotateSlider.value =
                Mathf.Clamp(rotateSlider.value + 1f, rotateSlider.minValue, rotateSlider.maxValue);
        }

        public void OnButtonRotateReset()
        {
            rotateSlider.value = 0f;
        }

        /// <summary>
        /// The label shows the raw slider value. The world rotation, not the local rotation, is set
        /// about the z axis.
        /// </summary>
        public void OnSliderRotateValueChange()
        {
            textRotateValue.text = rotateSlider.value + "°";
            imagePreview.rectTransform.rotation = Quaternion.Euler(0, 0, rotateSlider.value);
        }

        /// <summary>
        /// Next is called at the end of the coroutine, after the crop has been written.
        /// </summary>
        public void OnButtonToSetVrcParameterStep()
        {
            StartCoroutine(SaveImage());
        }

        /// <summary>
        /// Captures the screen rather than transforming the source texture. The JPEG therefore
        /// holds exactly what shows inside the trimming range, with pan, scale and rotation already
        /// applied.
        /// </summary>
        private IEnumerator SaveImage()
        {
            imageMask.SetActive(false);

            buttonImageMoveUp.gameObject.SetActive(false);
            buttonImageMoveDown.gameObject.SetActive(false);
            buttonImageMoveLeft.gameObject.SetActive(false);
            buttonImageMoveRight.gameObject.SetActive(false);

            // Waiting for the end of the frame lets the hidden mask and arrows be rendered out
            // before the screenshot is taken.
            yield return new WaitForEndOfFrame();

            var tex = ScreenCapture.CaptureScreenshotAsTexture();

            // GetPixels takes x and y as the block's lower-left corner, so the range's position is
            // used as that corner.
            int x = (int)imageTrimmingRange.position.x;
            int y = (int)imageTrimmingRange.position.y;
            // Multiplying by lossyScale turns the rect size into pixels. For example, a 400x300
            // rect under a 1.5 scale becomes a 600x450 crop.
            var imageTrimmingRangeSize = Vector2.Scale(imageTrimmingRange.rect.size,
                new Vector2(imageTrimmingRange.transform.lossyScale.x,
                    imageTrimmingRange.transform.lossyScale.y));
            int width = (int)imageTrimmingRangeSize.x;
            int height = (int)imageTrimmingRangeSize.y;

            var imageTex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = tex.GetPixels(x, y, width, height);
            imageTex.SetPixels(pixels);

            // Each capture overwrites the same file.
            File.WriteAllBytes(vrcAvatarCreateImagePath, imageTex.EncodeToJPG());
            
            Debug.Log("VrcAvatarCreateMenu.SaveImage: Save image path : " + vrcAvatarCreateImagePath);
            // Storing the path lets a later Open resume at SetParameter.
            vrcAvatarInfo.ImageFilePath = vrcAvatarCreateImagePath;
            SaveVrcAvatarInfoToLocal(vrcAvatarInfo);

            imageMask.SetActive(true);

            buttonImageMoveUp.gameObject.SetActive(true);
            buttonImageMoveDown.gameObject.SetActive(true);
            buttonImageMoveLeft.gameObject.SetActive(true);
            buttonImageMoveRight.gameObject.SetActive(true);

            // currentSteps is still SelectImage here, so Next shows the parameter panel.
            Next();
        }

        /// <summary>
        /// Changing gender also resets hair and clothes to that gender's first options, because the
        /// codes differ between genders.
        /// </summary>
        public void OnButtonTypeA()
        {
            vrcAvatarInfo.Gender = "M";
            vrcAvatarInfo.Hair = MaleHair01;
            vrcAvatarInfo.Clothes = MaleCloth01;

            OnParameterChange();
        }

        public void OnButtonTypeB()
        {
            vrcAvatarInfo.Gender = "F";
            vrcAvatarInfo.Hair = FemaleHair01;
            vrcAvatarInfo.Clothes = FemaleCloth01;

            OnParameterChange();
        }

        public void OnButtonHairA()
        {
            // Any Gender other than "M" picks the female code.
            vrcAvatarInfo.Hair = vrcAvatarInfo.Gender == "M" ? MaleHair01 : FemaleHair01;

            OnParameterChange();
        }

        public void OnButtonHairB()
        {
            vrcAvatarInfo.Hair = vrcAvatarInfo.Gender == "M" ? MaleHair02 : FemaleHair02;

            OnParameterChange();
        }

        public void OnButtonClothA()
        {
            vrcAvatarInfo.Clothes = vrcAvatarInfo.Gender == "M" ? MaleCloth01 : FemaleCloth01;

            OnParameterChange();
        }

        public void OnButtonClothB()
        {
            vrcAvatarInfo.Clothes = vrcAvatarInfo.Gender == "M" ? MaleCloth02 : FemaleCloth02;

            OnParameterChange();
        }

        /// <summary>
        /// Derives every button and preview image from Gender, Hair and Clothes, then saves. For
        /// Gender "F", Hair H52 and Clothes C5, only the FemaleHair02Cloth01 preview is enabled,
        /// Hair02 and Cloth01 show FemaleSelected, and Hair01 and Cloth02 show FemaleNormal. Codes
        /// that don't belong to the gender leave every preview image off.
        /// </summary>
        private void OnParameterChange()
        {
            bool isGenderM = vrcAvatarInfo.Gender == "M";
            
            buttonTypeANormal.SetActive(!isGenderM);
            buttonTypeASelect.SetActive(isGenderM);
            buttonTypeBNormal.SetActive(isGenderM);
            buttonTypeBSelect.SetActive(!isGenderM);
            
            buttonHair01Images[(int)ButtonState.MaleNormal].enabled = isGenderM && vrcAvatarInfo.Hair != MaleHair01;
            buttonHair01Images[(int)ButtonState.MaleSelected].enabled = isGenderM && vrcAvatarInfo.Hair == MaleHair01;
            buttonHair01Images[(int)ButtonState.FemaleNormal].enabled = !isGenderM && vrcAvatarInfo.Hair != FemaleHair01;
            buttonHair01Images[(int)ButtonState.FemaleSelected].enabled = !isGenderM && vrcAvatarInfo.Hair == FemaleHair01;
            
            buttonHair02Images[(int)ButtonState.MaleNormal].enabled = isGenderM && vrcAvatarInfo.Hair != MaleHair02;
            buttonHair02Images[(int)ButtonState.MaleSelected].enabled = isGenderM && vrcAvatarInfo.Hair == MaleHair02;
            buttonHair02Images[(int)ButtonState.FemaleNormal].enabled = !isGenderM && vrcAvatarInfo.Hair != FemaleHair02;
            buttonHair02Images[(int)ButtonState.FemaleSelected].enabled = !isGenderM && vrcAvatarInfo.Hair == FemaleHair02;

            buttonCloth01Images[(int)ButtonState.MaleNormal].enabled = isGenderM && vrcAvatarInfo.Clothes != MaleCloth01;
            buttonCloth01Images[(int)ButtonState.MaleSelected].enabled = isGenderM && vrcAvatarInfo.Clothes == MaleCloth01;
            buttonCloth01Images[(int)ButtonState.FemaleNormal].enabled = !isGenderM && vrcAvatarInfo.Clothes != FemaleCloth01;
            buttonCloth01Images[(int)ButtonState.FemaleSelected].enabled = !isGenderM && vrcAvatarInfo.Clothes == FemaleCloth01;
            
            buttonCloth02Images[(int)ButtonState.MaleNormal].enabled = isGenderM && vrcAvatarInfo.Clothes != MaleCloth02;
            buttonCloth02Images[(int)ButtonState.MaleSelected].enabled = isGenderM && vrcAvatarInfo.Clothes == MaleCloth02;
            buttonCloth02Images[(int)ButtonState.FemaleNormal].enabled = !isGenderM && vrcAvatarInfo.Clothes != FemaleCloth02;
            buttonCloth02Images[(int)ButtonState.FemaleSelected].enabled = !isGenderM && vrcAvatarInfo.Clothes == FemaleCloth02;
            
            avatarPreviewImages[(int)AvatarPreviewType.MaleHair01Cloth01].enabled =
                isGenderM && vrcAvatarInfo.Hair == MaleHair01 && vrcAvatarInfo.Clothes == MaleCloth01;
            avatarPreviewImages[(int)AvatarPreviewType.MaleHair01Cloth02].enabled =
                isGenderM && vrcAvatarInfo.Hair == MaleHair01 && vrcAvatarInfo.Clothes == MaleCloth02;
            avatarPreviewImages[(int)AvatarPreviewType.MaleHair02Cloth01].enabled =
                isGenderM && vrcAvatarInfo.Hair == MaleHair02 && vrcAvatarInfo.Clothes == MaleCloth01;
            avatarPreviewImages[(int)AvatarPreviewType.MaleHair02Cloth02].enabled =
                isGenderM && vrcAvatarInfo.Hair == MaleHair02 && vrcAvatarInfo.Clothes == MaleCloth02;
            avatarPreviewImages[(int)AvatarPreviewType.FemaleHair01Cloth01].enabled =
                !isGenderM && vrcAvatarInfo.Hair == FemaleHair01 && vrcAvatarInfo.Clothes == FemaleCloth01;
            avatarPreviewImages[(int)AvatarPreviewType.FemaleHair01Cloth02].enabled =
                !isGenderM && vrcAvatarInfo.Hair == FemaleHair01 && vrcAvatarInfo.Clothes == FemaleCloth02;
            avatarPreviewImages[(int)AvatarPreviewType.FemaleHair02Cloth01].enabled =
                !isGenderM && vrcAvatarInfo.Hair == FemaleHair02 && vrcAvatarInfo.Clothes == FemaleCloth01;
            avatarPreviewImages[(int)AvatarPreviewType.FemaleHair02Cloth02].enabled =
                !isGenderM && vrcAvatarInfo.Hair == FemaleHair02 && vrcAvatarInfo.Clothes == FemaleCloth02;

            Debug.Log(
                $"VrcAvatarCreateMenu.OnParameterChange : Gender - {vrcAvatarInfo.Gender}, Hair - {vrcAvatarInfo.Hair}, Cloth - {vrcAvatarInfo.Clothes}");

            // Saving after each choice lets a reopened menu restore the exact selection.
            SaveVrcAvatarInfoToLocal(vrcAvatarInfo);
        }

        /// <summary>
        /// After confirmation, starts a load with the current record and opens the loading popup,
        /// whose close callback is Next. This runs while currentSteps is SetParameter.
        /// </summary>
        public void OnButtonVrcAvatarCreate()
        {
            ((Common2ButtonPopup)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false))
                ?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_create_body"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                        {
                            Debug.Log(
                                $"VrcAvatarCreateMenu.OnButtonVrcAvatarCreate : Gender - {vrcAvatarInfo.Gender}, Hair - {vrcAvatarInfo.Hair}, Cloth - {vrcAvatarInfo.Clothes}");
                            SingletonMonoBehaviour<VrcAvatarLoadManager>.Instance.StartLoad(vrcAvatarInfo, AvatarDelegate, null);
                            popupVrcAvatarCreating =
                                (PopupVrcAvatarCreating)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/VrcAvatarCreating", false, false);

                            popupVrcAvatarCreating.Initialize(() => { Next(); });
                        }, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
        }

        /// <summary>
        /// Load callback from VrcAvatarLoadManager. It counts as success only when isSuccess is
        /// true and an object was returned, and it returns that result; the other arguments are not
        /// read.
        /// </summary>
        private bool AvatarDelegate(bool isSuccess, string requestName, string assetName, bool isInstantiated,
            bool femaleMotion, UnityEngine.Object obj, AsyncBundleCallbackContext context)
        {
            if (isSuccess && obj != null)
            {
                popupVrcAvatarCreating.Close(null);

                if (vrcAvatarObject != null)
                {
                    Destroy(vrcAvatarObject);
                }

                vrcAvatarObject = obj as GameObject;
                // The loaded avatar's animator controller is replaced with the one assigned on
                // this menu.
                vrcAvatarObject.GetComponent<Animator>().runtimeAnimatorController = animatorController;

                vrcAvatarObject.SetLayerRecursively(PLAYER_LOCAL_LAYER);

                // worldPositionStays is false, so the avatar keeps its local transform relative to
                // the focus point.
                vrcAvatarObject.transform.SetParent(previewAvatarFocus, false);

                // RelationId and VrcFileName are taken from the saved JSON rather than from the
                // callback arguments, then kept in the working record.
                var localInfo = JsonUtilityExtensions.LoadFromJsonData<VrcAvatarInfo>(vrcAvatarCreateInfosSavePath, false);

                vrcAvatarInfo.RelationId = localInfo.RelationId;
                vrcAvatarInfo.VrcFileName = localInfo.VrcFileName;

                // With the popup's close callback this can advance twice. From SetParameter the
                // pair ends at ConfirmAvatar; from LoadingAvatar, set in Open, the second call
                // lands in the empty ConfirmAvatar case.
                Next();

                return true;
            }
            else
            {
                // The field is set only when a load starts from Open or from the create button.
                if (popupVrcAvatarCreating != null)
                {
                    // Its close callback moves the steps on, which a failed load must not do.
                    popupVrcAvatarCreating.Initialize();
                    popupVrcAvatarCreating.Close(null);
                }

                ((PopupCommonOk)PopupManager.Instance
                    .OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false, false))
                    .Initialize(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_create_failed_body"),
                        () =>
                        {
                            // The reset below matches the ConfirmAvatar branch of OnButtonBack. It
                            // also clears the photo editor, so the user starts again from image
                            // selection.
                            if (vrcAvatarObject != null)
                            {
                                Destroy(vrcAvatarObject);
                            }

                            vrcAvatarInfo.VrcId = vrcAvatarInfo.VrcId;
                            vrcAvatarInfo.RelationId = "";
                            vrcAvatarInfo.Gender = "M";
                            vrcAvatarInfo.Clothes = MaleCloth01;
                            vrcAvatarInfo.Hair = MaleHair01;
                            vrcAvatarInfo.VrcFileName = "";
                            vrcAvatarInfo.ImageFilePath = "";
                            SaveVrcAvatarInfoToLocal(vrcAvatarInfo);

                            SetImageEditActive(null);

                            setVrcParameter.SetActive(false);
                            imageSelect.SetActive(true);

                            currentSteps = VrcAvatarCreateSteps.SelectImage;
                        },
                        null, true
                    );
                // A false result signals the failed load back to the caller.
                return false;
            }
        }

        /// <summary>
        /// OK runs OnButtonBack, which from ConfirmAvatar discards the generated avatar and returns
        /// to image selection.
        /// </summary>
        public void OnButtonRegenerateAvatar()
        {
            ((Common2ButtonPopup)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false))
                ?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_regenerate_avatar_body"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        OnButtonBack, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
        }

        /// <summary>
        /// With no created VRC avatar the result is applied at once; otherwise the user first
        /// confirms replacing the existing one.
        /// </summary>
        public void OnButtonAvatarConfirm()
        {
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo == null)
            {
                ApplyAvatar();
                return;
            }

            ((Common2ButtonPopup)PopupManager.Instance
                .OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false))
                ?.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_avatar_confirm_body"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                        ApplyAvatar, true, "se_common_ok"),
                    new Common2ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, "se_common_cancel"),
                    1000);
        }

        /// <summary>
        /// Sends the record to the server; the rest runs in the update callback. The thumbnail is
        /// saved while the confirmation panel is still up, before Close destroys the preview avatar
        /// and hides the panels.
        /// </summary>
        private void ApplyAvatar()
        {
            VrcAvatarInfoContainer.UpdateVrcAvatarInfo(vrcAvatarInfo, () =>
            {
                Debug.Log("VrcAvatarLoader.LoadAvatar Update DB Successes.");
                // The photo path is cleared before the record is stored as the user's created
                // avatar info.
                vrcAvatarInfo.ImageFilePath = "";
                SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.CreatedVrcAvatarInfo = vrcAvatarInfo;

                // Only inside a room is the new avatar applied at once, as a VRC-type AvatarInfo
                // keyed by RelationId. It is shown in the profile preview when that menu is a
                // ProfilePopup.
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.binaryName = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_vrc_create_menu_avatar_name");
                    avatarInfo.binaryCode = vrcAvatarInfo.RelationId;
                    avatarInfo.avatarType = (int)PopupAvatarListView.AvatarType.Vrc;

                    SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.VrcAvatarInfo = avatarInfo;

                    var profilePopup = MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile) as ProfilePopup;
                    if (profilePopup != null)
                    {
                        profilePopup.previewAvatarControl.ApplyOriginalAvatar(
                            DefaultPreviewAvatarControl.ApplyAvatarTarget.PreviewAndOperation, avatarInfo, null);
                    }
                }

                SaveVrcAvatarThumbnailImage();

                // Replaces the saved progress with a fresh record of male defaults and empty
                // strings, so the next Open starts at image selection.
                SaveVrcAvatarInfoToLocal(new VrcAvatarInfo("", "", "M", MaleCloth01, MaleHair01, "", ""));

                Close();
            });
        }

        /// <summary>
        /// Crops a block of avatarPreview's texture and overwrites the thumbnail JPEG. Unlike
        /// SaveImage, no lossyScale is applied: anchoredPosition (64, 32) with a 256x256 rect
        /// copies pixels (64, 32) to (319, 287).
        /// </summary>
        private void SaveVrcAvatarThumbnailImage()
        {
            int x = (int)avatarThumbnailRange.anchoredPosition.x;
            int y = (int)avatarThumbnailRange.anchoredPosition.y;
            int width = (int)avatarThumbnailRange.rect.width;
            int height = (int)avatarThumbnailRange.rect.height;

            var tex = Texture2DExtensions.TextureToTexture2D(avatarPreview.texture);
            var imageTex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = tex.GetPixels(x, y, width, height);
            imageTex.SetPixels(pixels);

            File.WriteAllBytes(vrcAvatarThumbnailImagePath, imageTex.EncodeToJPG());
        }
    }
}
