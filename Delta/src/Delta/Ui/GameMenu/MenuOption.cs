/*
 * Drives the in-game options popup, turning each control's input into calls to AppConfig, the
 * sound mixer, the movement and camera managers and the voice engine. Initialize must run first:
 * it localizes texts, finds the device's move controllers, sorts OptionContent's children into tab
 * groups by a four-character name prefix, and hides the ones the device, project or build
 * excludes. The tab handlers then show one group and hide the others, and InitializeViewSetting
 * copies saved settings back into the controls. Some toggles only set the static IsOverwrite flag,
 * and SaveViewSetting reads it to decide whether to post those settings to the server through
 * SaveOption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Sound;
using mmvv;
using Delta.VtClient.Gimmick;
using Delta.Network.Thumbnail;
using Delta.SaveData;
using Delta.Webview;

namespace Delta.Ui.GameMenu
{
    public class MenuOption : PopupBase
    {
        /// <summary>
        /// Scale between the 0–1 range of the UI sliders and the 0–100 integers stored in
        /// AppConfig; the camera speed slider and its label use it too, so changing it shifts every
        /// such conversion.
        /// </summary>
        public const float SOUND_SLIDER_VALUE_MAX = 100f;
        private const string subTitle = "オプション";
        private const string CARDBOARD = "Cardboard";

        /// <summary>
        /// Name prefixes for OptionContent children. Each is exactly four characters, because
        /// GetPrefix compares only the first four characters of a child's name, so "sys_MoveSpeed"
        /// belongs to the system tab.
        /// </summary>
        private static readonly string SYSTEM_ = "sys_";
        private static readonly string CAMERA_ = "cam_";
        private static readonly string SOUND_ = "snd_";
        private static readonly string PUSH_ = "psh_";
        private static readonly string PRODUCT_ = "prd_";
        private static readonly string TUTORIAL_ = "tut_";

        /// <summary>
        /// Starting tab, used both as an index into optionTabs and as the InitializeViewSetting
        /// switch value, so the numbers must match the order of optionTabs.
        /// </summary>
        public enum InitializeTab
        {
            SYSTEM = 0,
            CAMERA = 1,
            SOUND = 2,
            PUSH = 3,
            PRODUCT = 4,
            TUTORIAL = 5,
        }

        /// <summary>
        /// The number is compared as text with the fifth character of a tutorial object's name, so
        /// "tut_1…" belongs to Tutorial and "tut_2…" to Tutorial2.
        /// </summary>
        public enum TutorialSubTab
        {
            Tutorial = 1,
            Tutorial2 = 2,
        }

        [Serializable]
        public enum Type
        {
            None = 0,
            Category = 1,
            Option = 2,
        }

        /// <summary>
        /// Pairs a category state with the panel shown for it; CategoryObjectActive shows the
        /// panels whose state matches and hides the rest.
        /// </summary>
        [Serializable]
        private struct ViewObject
        {
            public UiColliderCategory.State state;
            public GameObject obj;
        }

        /// <summary>
        /// Set by the server-backed toggles when their AppConfig setter returns true, and cleared
        /// by SaveViewSetting or InitializeViewSetting. It is static, so a pending change survives
        /// across popup instances until one of those clears it.
        /// </summary>
        public static bool IsOverwrite { get; private set; } = false;

        private InitializeTab initTab;
        [SerializeField]
        private UiColliderOption[] optionTabs;
        /// <summary>
        /// Count of objects shown for the current tutorial sub-tab, set by OnClickTab_SubTutorial
        /// and passed to the tutorial popup as its page count.
        /// </summary>
        private int pageMax;
        [SerializeField]
        private GameObject CategoryMenu;
        [SerializeField]
        private GameObject OptionMenu;
        [SerializeField]
        private ViewObject[] viewObjectList;
        [SerializeField]
        private Slider moveSpeed;
        [SerializeField]
        private Text moveSpeedText;
        [SerializeField]
        private Dropdown micDeviceChangeUI;
        [SerializeField]
        private Slider cameraAngleSpeed;
        [SerializeField]
        private Text cameraAngleSpeedText;
        [SerializeField]
        private Slider avatarDisplayNum;
        [SerializeField]
        private Text avatarDisplayNumText;
        /// <summary>
        /// Image pairs below use index 0 for the on state and index 1 for the off state, so each
        /// array needs at least two entries.
        /// </summary>
        [SerializeField]
        private GameObject[] viewImages;
        [SerializeField]
        private GameObject[] camreverseXImages;
        [SerializeField]
        private GameObject[] camreverseYImages;
        [SerializeField]
        private GameObject[] menuMoveImages;
        [SerializeField]
        private GameObject[] tipEffectImages;
        [SerializeField]
        private GameObject[] thumbnailAutoImages;
        [SerializeField]
        private GameObject checkMarkPlayerNameplate;
        [SerializeField]
        private GameObject checkMarkNameplate;
        [SerializeField]
        private GameObject checkMarkChat;
        /// <summary>
        /// Assigned only on PC and smartphone; the smartphone one is also the controller that
        /// ChangeEyeMode uses.
        /// </summary>
        private MoveControllerNonVR nonVRMoveController;
        private MoveControllerSmartphone moveControllerSmartphone;
        [SerializeField]
        private UiColliderBase[] categoryUis;
        [SerializeField]
        private UiColliderBase[] settingUis;
        [SerializeField]
        private UiColliderBase[] otherInfoUis;
        [SerializeField]
        private UiColliderBase[] debugUis;
        [SerializeField]
        private Transform OptionContent;
        /// <summary>
        /// Per-device and per-project exclusion lists, matched against OptionContent's direct
        /// children by reference.
        /// </summary>
        [SerializeField]
        private GameObject[] vrIgnoreOptionObjects;
        [SerializeField]
        private GameObject[] cloudGamingIgnoreOptionObjects;
        [SerializeField]
        private GameObject[] pcIgnoreOptionObjects;
        [SerializeField]
        private GameObject[] smartphoneIgnoreOptionObjects;
        [SerializeField]
        private GameObject[] projectLifeIgnoreOptionObjects;
        [SerializeField]
        private GameObject[] projectChemistryIgnoreOptionObjects;
        [SerializeField]
        private GameObject debuggerObject;
        [SerializeField]
        private GameObject lowLatencyObject;
        [SerializeField]
        private GameObject tutorialButton;
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_OPTION))]
        private Text[] localizeTexts;
        [SerializeField]
        private Text PrivacyPolicyText;
        [SerializeField]
        private UiColliderButton prd_TermsOfService;
        [SerializeField]
        private UiColliderButton prd_PrivacyPolicy;
        [SerializeField]
        private UiColliderButton prd_Tokutei;
        /// <summary>
        /// All UiSoundSlider components under this popup, inactive ones included, collected once in
        /// Awake.
        /// </summary>
        private List<UiSoundSlider> soundSliders;
        [SerializeField]
        private GameObject checkMarkEchoCanceller;
        [SerializeField]
        private GameObject checkMarkNoiseSuppression;
        [SerializeField]
        private GameObject checkMarkGainControl;
        [SerializeField]
        private GameObject checkMarkLowLatency;

        private TutorialSubTab SubTab = TutorialSubTab.Tutorial;
        [SerializeField]
        private Type OptionType = Type.Category;
        /// <summary>
        /// Tab prefix to the objects shown for that tab. A key is added only when its group has at
        /// least one object, so asking for an absent prefix hides every group.
        /// </summary>
        private Dictionary<string, List<GameObject>> optionObjectGroups = new Dictionary<string, List<GameObject>>();

        public InitializeTab InitTab
        {
            get { return initTab; }
            set { initTab = value; }
        }

        private void Awake()
        {
            // Passing true also finds sliders on inactive objects, so sliders inside hidden tabs
            // are still updated.
            soundSliders = gameObject.GetComponentsInChildren<UiSoundSlider>(true).ToList();
        }

        public void Initialize()
        {
            // Localized UI texts are matched to localizeTexts by the names of the TEXT_UI_OPTION
            // enum.
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_OPTION)));
            PrivacyPolicyText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_menuoption_1_2");

            // The device is read once here and decides which controllers, scroll support and
            // collider parts are set up below.
            DeviceTypeManager.Device device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
            if (device == DeviceTypeManager.Device.Pc || device == DeviceTypeManager.Device.Smartphone)
            {
                // The casts yield null when MoveController is of another type, so the smartphone
                // controller is set only on a smartphone build with a matching controller.
                nonVRMoveController = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
                if (device == DeviceTypeManager.Device.Smartphone)
                {
                    moveControllerSmartphone = nonVRMoveController as MoveControllerSmartphone;
                }
            }

            // VR needs a collider-based scroll view on the option list; the component check keeps
            // repeated Initialize calls from adding a second one.
            if (device == DeviceTypeManager.Device.VR && !OptionContent.gameObject.GetComponent<UiColliderScrollView>())
            {
                OptionContent.gameObject.AddComponent<UiColliderScrollView>().ScrollState = UiColliderScrollView.State.ScrollViewVertical;
            }

            InitializeUis(categoryUis);
            InitializeUis(settingUis);
            InitializeUis(otherInfoUis);
            InitializeUis(debugUis);

            if (AppConfig.projectId == AppConfig.ProjectId.Pike && tutorialButton != null)
            {
                tutorialButton.SetActive(false);
            }

            // On this project with English selected, the three product buttons have their
            // components turned off, so those three links are not active.
            if (AppConfig.projectId == AppConfig.ProjectId.Chemistry
                && Singleton<ApplicationLanguage>.Instance.Language == Singleton<ApplicationLanguage>.Instance.Code.GetCode(SystemLanguage.English))
            {
                prd_TermsOfService.enabled = false;
                prd_PrivacyPolicy.enabled = false;
                prd_Tokutei.enabled = false;
            }

            // The detailed option list is shown and the category menu hidden before the children
            // are sorted.
            SetOptionMenu(Type.Option);

            if (OptionContent != null)
            {
                List<GameObject> systemObjects = new List<GameObject>();
                List<GameObject> cameraObjects = new List<GameObject>();
                List<GameObject> soundObjects = new List<GameObject>();
                List<GameObject> productObjects = new List<GameObject>();
                List<GameObject> tutorialObjects = new List<GameObject>();

                // The checks run in a fixed order: device exclusion first, then the project,
                // debug, cloud gaming and intercom rules, then the prefix. A child hidden by any
                // of them never enters a group, so later tab switches never show it again.
                foreach (Transform child in OptionContent)
                {
                    GameObject obj = child != null ? child.gameObject : null;
                    if (obj == null)
                    {
                        continue;
                    }

                    if (IsIgnoredByDevice(obj))
                    {
                        obj.SetActive(false);
                        continue;
                    }

                    if (AppConfig.projectId == AppConfig.ProjectId.Life && projectLifeIgnoreOptionObjects.Contains(obj))
                    {
                        obj.SetActive(false);
                    }
                    else if (!AppConfig.SRDebugEnabled && debuggerObject != null && debuggerObject == obj)
                    {
                        obj.SetActive(false);
                    }
                    else if (AppConfig.IsCloudGaming && cloudGamingIgnoreOptionObjects.Contains(obj))
                    {
                        obj.SetActive(false);
                    }
                    else if (AppConfig.projectId != AppConfig.ProjectId.Life && obj.name == "snd_Intercom")
                    {
                        obj.SetActive(false);
                    }
                    else
                    {
                        // Names shorter than four characters get "_", which matches no prefix, so
                        // those objects fall to the final branch and are hidden.
                        string prefix = GetPrefix(obj.name);
                        if (prefix.Equals(SYSTEM_))
                        {
                            systemObjects.Add(obj);
                        }
                        else if (prefix.Equals(CAMERA_))
                        {
                            cameraObjects.Add(obj);
                        }
                        else if (prefix.Equals(SOUND_))
                        {
                            soundObjects.Add(obj);
                        }
                        else if (prefix.Equals(PRODUCT_))
                        {
                            productObjects.Add(obj);
                        }
                        else if (prefix.Equals(TUTORIAL_))
                        {
                            tutorialObjects.Add(obj);
                        }
                        else
                        {
                            obj.SetActive(false);
                        }
                    }
                }

                if (systemObjects.Count > 0)
                {
                    optionObjectGroups[SYSTEM_] = systemObjects;
                }
                if (cameraObjects.Count > 0)
                {
                    optionObjectGroups[CAMERA_] = cameraObjects;
                }
                if (soundObjects.Count > 0)
                {
                    optionObjectGroups[SOUND_] = soundObjects;
                }
                if (productObjects.Count > 0)
                {
                    optionObjectGroups[PRODUCT_] = productObjects;
                }
                if (tutorialObjects.Count > 0)
                {
                    optionObjectGroups[TUTORIAL_] = tutorialObjects;
                }
            }

            // VR interaction is by collider, so every grouped row gets a background collider and
            // every slider gets a collider slider.
            if (device == DeviceTypeManager.Device.VR)
            {
                foreach (KeyValuePair<string, List<GameObject>> group in optionObjectGroups)
                {
                    if (group.Value == null)
                    {
                        continue;
                    }
                    foreach (GameObject obj in group.Value)
                    {
                        // The scale repair runs only when the background collider is first added,
                        // so it happens once per row.
                        if (!obj.GetComponent<UiColliderBackGround>())
                        {
                            obj.AddComponent<UiColliderBackGround>();
                            foreach (RectTransform rect in obj.transform.GetComponentsInChildren<RectTransform>())
                            {
                                // Walks from each child RectTransform up to, but not including,
                                // OptionContent and sets a zero z scale to 1; with a zero z scale,
                                // any 3D collider added beneath it would have no depth.
                                for (Transform parent = rect.transform.parent; parent != null && parent != OptionContent; parent = parent.parent)
                                {
                                    if (parent.localScale.z == 0f)
                                    {
                                        parent.localScale = new Vector3(parent.localScale.x, parent.localScale.y, 1f);
                                    }
                                }
                            }
                        }
                        foreach (Slider slider in obj.GetComponentsInChildren<Slider>())
                        {
                            if (!slider.transform.gameObject.GetComponent<UiColliderSlider>())
                            {
                                slider.transform.gameObject.AddComponent<UiColliderSlider>();
                            }
                        }
                    }
                }
            }

            // Cloud gaming turns noise suppression and echo cancelling off in the saved config
            // before the check marks below are set.
            if (AppConfig.IsCloudGaming)
            {
                AppConfig.Instance.SetNoiseSuppression(false);
                AppConfig.Instance.SetEchoCanceller(false);
            }

            checkMarkPlayerNameplate.SetActive(AppConfig.Instance.showPlayerNamePlate);
            checkMarkNameplate.SetActive(AppConfig.Instance.showOtherNamePlate);
            checkMarkChat.SetActive(AppConfig.Instance.showChatCallout);
            // These two check marks follow the voice engine's live state rather than AppConfig.
            checkMarkEchoCanceller.SetActive(MMVVEngineManager.Instance.echoCancellerEnabled);
            checkMarkNoiseSuppression.SetActive(MMVVEngineManager.Instance.enableNoiseSuppression);
            // optionTabs must have more entries than the numeric value of InitTab, or the indexing
            // throws.
            optionTabs[(int)InitTab].EnableButtonImage();
        }

        /// <summary>
        /// Null and destroyed entries are skipped, because Unity's object test treats a destroyed
        /// component as false.
        /// </summary>
        private static void InitializeUis(UiColliderBase[] uis)
        {
            foreach (UiColliderBase ui in uis)
            {
                if (ui)
                {
                    ui.Initialize();
                }
            }
        }

        /// <summary>
        /// Each device reads only its own list; any other device type excludes nothing.
        /// </summary>
        private bool IsIgnoredByDevice(GameObject obj)
        {
            DeviceTypeManager.Device device = SingletonMonoBehaviour<DeviceTypeManager>.Instance.device;
            if (device == DeviceTypeManager.Device.VR)
            {
                return vrIgnoreOptionObjects.Contains(obj);
            }
            if (device == DeviceTypeManager.Device.Pc)
            {
                return pcIgnoreOptionObjects.Contains(obj);
            }
            if (device == DeviceTypeManager.Device.Smartphone)
            {
                return smartphoneIgnoreOptionObjects.Contains(obj);
            }
            return false;
        }

        /// <summary>
        /// For example "cam_Reverse" gives "cam_" and "ab" gives "_".
        /// </summary>
        private static string GetPrefix(string name)
        {
            return name.Length >= 4 ? name.Substring(0, 4) : "_";
        }

        public void Open()
        {
        }

        /// <summary>
        /// Calls the base close with no callback, then hides every category panel so the next open
        /// starts with none shown.
        /// </summary>
        public void Close()
        {
            Close(null);
            CategoryObjectAllDisable();
        }

        /// <summary>
        /// Settings are saved before the game menu reopens on its option entry; the callback runs
        /// right away when nothing needs a server save, or after the server save succeeds.
        /// </summary>
        public void BackMenu()
        {
            SaveViewSetting(() =>
            {
                MainMenu.Instance?.GameMenu?.OpenMenu(UiColliderMenu.MenuObjectType.Option, true);
            });
        }

        public void ViewSetting()
        {
            SaveViewSetting(InitializeViewSetting);
        }

        /// <summary>
        /// Environment data is always saved locally. When IsOverwrite is set, the server settings
        /// are posted and the callback waits for success; on failure there is no error handler, so
        /// the callback never runs. The flag is cleared as soon as the request starts, not when it
        /// finishes.
        /// </summary>
        public static void SaveViewSetting(Action _callback)
        {
            SaveDataManager.Save_Environment();
            if (IsOverwrite)
            {
                SaveOption(_dat =>
                {
                    AppConfig.Instance.SaveNotificationSetting();
                    _callback?.Invoke();
                }, null);
                IsOverwrite = false;
                return;
            }
            _callback?.Invoke();
        }

        /// <summary>
        /// Loads saved values into every control, shows the settings category, then opens the
        /// starting tab and clears IsOverwrite.
        /// </summary>
        private void InitializeViewSetting()
        {
            Open();
            soundSliders.ForEach(s =>
            {
                Delta.Sound.AudioType audioType = UiSoundSlider.GetAudioType(s.SliderType);
                // Voice volume never goes to the mixer (ChangeSoundSliderValue skips the mixer for
                // VOICE), so it is read from AppConfig: a stored 80 gives a slider value of 0.8
                // and the text "80".
                if (audioType == Delta.Sound.AudioType.VOICE)
                {
                    float rate = AppConfig.Instance.soundVolumeVoice / SOUND_SLIDER_VALUE_MAX;
                    float value = SOUND_SLIDER_VALUE_MAX * rate;
                    s.SoundSlider.value = rate;
                    s.SoundText.text = ((int)value).ToString();
                    return;
                }
                // Other sliders read the current mixer level, for example 0.35, which shows as
                // "35"; sliders of unknown type are left unchanged.
                if (audioType != Delta.Sound.AudioType.Unknown)
                {
                    float volume = IWSound.GetMixerVolume(audioType);
                    float value = SOUND_SLIDER_VALUE_MAX * volume;
                    s.SoundSlider.value = volume;
                    s.SoundText.text = ((int)value).ToString();
                }
            });

            // The microphone list is rebuilt before the sensitivity sliders are set, so the
            // dropdown shows the current devices.
            UpdateMicDevicePullDown();

            soundSliders.FindAll(s => s.SliderType == UiSoundSlider.SoundSliderType.MIC_SENSITIVE).ForEach(s =>
            {
                float rate = AppConfig.Instance.soundVolumeMicSensitive / SOUND_SLIDER_VALUE_MAX;
                float value = SOUND_SLIDER_VALUE_MAX * rate;
                s.SoundSlider.value = rate;
                s.SoundText.text = ((int)value).ToString();
            });

            moveSpeedText.text = moveSpeed.value.ToString();

            cameraAngleSpeed.value = SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed;
            UpdateCameraAngleSpeedText();

            OtherAvatarManager avatarManager = SingletonMonoBehaviour<OtherAvatarManager>.Instance;
            // The slider stores a fraction of validAvatarMax; a saved 10 out of a maximum of 40
            // gives 0.25.
            avatarDisplayNum.value = (float)AppConfig.Instance.avatarDisplayNum / avatarManager.validAvatarMax;
            avatarDisplayNumText.text = string.Format("{0} / {1}", avatarManager.validAvatarNum, avatarManager.validAvatarMax);

            // The saved values are passed back through the click handlers to refresh images and
            // controllers. For the camera view, the handler returns at once because the value
            // equals the saved one, so the camera is not switched again.
            OnClickCahangeFPSTPS(AppConfig.Instance.camViewType);
            OnClickLRInputOperation(AppConfig.Instance.lrInputOperation);
            OnClickTipEffect(AppConfig.Instance.tipEffect);
            OnClickAutoThumbnail(AppConfig.Instance.IsThumbnailAuto);
            OnClickReverseCameraX(AppConfig.Instance.camXReverse);
            OnClickReverseCameraY(AppConfig.Instance.camYReverse);
            CategoryObjectActive(UiColliderCategory.State.Setting);
            OnClickAvatarDisplayPriority(AppConfig.Instance.avatarDisplayPriority);
            OnClickVoiceChatPriority(AppConfig.Instance.voiceChatPriority);
            // When ShowMoveControl is set, Show is always used, whatever was saved.
            OnClickMouseMoveShowHide(AppConfig.ShowMoveControl ? AppConfig.MouseMoveShowHide.Show : AppConfig.Instance.mouseMoveShowHide);

            // Only the system and tutorial starting tabs are handled; any other value logs an
            // error and leaves tab visibility as it was.
            switch (InitTab)
            {
                case InitializeTab.SYSTEM:
                    OnClickTab_System();
                    break;
                case InitializeTab.TUTORIAL:
                    OnClickTab_SubTutorial(TutorialSubTab.Tutorial);
                    break;
                default:
                    Debug.LogError("開時のタブが設定されていません");
                    break;
            }
            IsOverwrite = false;
        }

        /// <summary>
        /// Formats the slider value with two fixed decimals. For example 1.5 becomes 150, then 1.5
        /// again, so integer 1, tenths 5, hundredths 50 - 50 = 0, giving "1.50"; building the text
        /// by hand keeps the trailing zero.
        /// </summary>
        private void UpdateCameraAngleSpeedText()
        {
            float speed = (int)(cameraAngleSpeed.value * SOUND_SLIDER_VALUE_MAX) / SOUND_SLIDER_VALUE_MAX;
            int integer = (int)speed;
            int tenths = (int)((speed - integer) * 10f);
            int hundredths = (int)((speed - integer) * SOUND_SLIDER_VALUE_MAX) - tenths * 10;
            cameraAngleSpeedText.text = integer.ToString() + "." + tenths.ToString() + hundredths.ToString();
        }

        public void ViewAccount()
        {
        }

        public void ViewOtherInfo()
        {
            Open();
            CategoryObjectActive(UiColliderCategory.State.OtherInfo);
        }

        public void ViewDebug()
        {
            Open();
            CategoryObjectActive(UiColliderCategory.State.Debug);
        }

        /// <summary>
        /// Hides every category panel that is active; entries with no object are skipped.
        /// </summary>
        private void CategoryObjectAllDisable()
        {
            foreach (ViewObject view in viewObjectList)
            {
                if (view.obj != null && view.obj.activeSelf)
                {
                    view.obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows the panels whose state matches and hides the others, calling SetActive only when
        /// the state changes. Every entry needs an object here, as there is no null check.
        /// </summary>
        private void CategoryObjectActive(UiColliderCategory.State category)
        {
            for (int i = 0; i < viewObjectList.Length; i++)
            {
                ViewObject view = viewObjectList[i];
                bool active = view.state == category;
                if (view.obj.activeSelf != active)
                {
                    view.obj.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Handles a moved volume slider. For example a value of 0.75 stores 75 for the slider's
        /// type, and the text shows "75".
        /// </summary>
        public void ChangeSoundSliderValue(UiSoundSlider slider)
        {
            if (slider == null || slider.SoundSlider == null)
            {
                return;
            }

            int volume = (int)(slider.SoundSlider.value * SOUND_SLIDER_VALUE_MAX);
            switch (slider.SliderType)
            {
                case UiSoundSlider.SoundSliderType.MASTER:
                    AppConfig.Instance.SetSoundVolumeMaster(volume);
                    break;
                case UiSoundSlider.SoundSliderType.APP:
                    AppConfig.Instance.SetSoundVolumeApp(volume);
                    break;
                case UiSoundSlider.SoundSliderType.WORLD:
                    AppConfig.Instance.SetSoundVolumeWorld(volume);
                    break;
                case UiSoundSlider.SoundSliderType.SE:
                    AppConfig.Instance.SetSoundVolumeSE(volume);
                    break;
                case UiSoundSlider.SoundSliderType.VOICE:
                    AppConfig.Instance.SetSoundVolumeVoice(volume);
                    break;
            }

            // Voice output volume is the product of both fractions: voice 80 and master 50 give
            // 0.8 × 0.5 = 0.4, so it is recomputed whenever either of them changes.
            if (slider.SliderType == UiSoundSlider.SoundSliderType.MASTER || slider.SliderType == UiSoundSlider.SoundSliderType.VOICE)
            {
                SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetOutputVolume(
                    AppConfig.Instance.soundVolumeVoice / SOUND_SLIDER_VALUE_MAX * (AppConfig.Instance.soundVolumeMaster / SOUND_SLIDER_VALUE_MAX));
            }

            // Every type except VOICE also goes to the mixer, with the raw 0–1 slider value.
            if (slider.SliderType != UiSoundSlider.SoundSliderType.VOICE)
            {
                IWSound.SetMixerVolume(UiSoundSlider.GetAudioType(slider.SliderType), slider.SoundSlider.value);
            }

            float displayValue = slider.SoundSlider.value * SOUND_SLIDER_VALUE_MAX;
            if (slider.SoundText)
            {
                slider.SoundText.text = ((int)displayValue).ToString();
            }
        }

        /// <summary>
        /// Stores the name of the selected option as the microphone setting, asks the device
        /// manager to refresh and switch to it, then rebuilds the list. An empty or missing
        /// dropdown does nothing.
        /// </summary>
        public void ChangeMicDeviceChange()
        {
            if (micDeviceChangeUI == null || micDeviceChangeUI.options == null || micDeviceChangeUI.options.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < micDeviceChangeUI.options.Count; i++)
            {
                if (micDeviceChangeUI.value == i)
                {
                    string deviceName = micDeviceChangeUI.options[i].text;
                    AppConfig.Instance.SetSoundMicDeviceSetting(deviceName);
                    SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.UpdateMicDevice();
                    SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.SetMicDeviceChange(deviceName, null);
                    break;
                }
            }
            UpdateMicDevicePullDown();
        }

        /// <summary>
        /// Rebuilds the dropdown from the device manager's list. Whenever an entry matches the
        /// device now in use, it is swapped with the first entry, so [A, B, C] with C in use
        /// becomes [C, B, A]. The swap writes into the list the manager returns.
        /// </summary>
        public void UpdateMicDevicePullDown()
        {
            if (micDeviceChangeUI == null || micDeviceChangeUI.options == null)
            {
                return;
            }

            micDeviceChangeUI.ClearOptions();
            List<string> devices = SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.getMicDevices;
            string playingDevice = SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance.getNowPlayingMicDevice;
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i] == playingDevice)
                {
                    string first = devices[0];
                    devices[0] = playingDevice;
                    devices[i] = first;
                }
            }
            micDeviceChangeUI.AddOptions(devices);

            // Selects the option whose text equals the saved device name; if none matches, the
            // dropdown keeps the selection it got when the options were added.
            for (int i = 0; i < micDeviceChangeUI.options.Count; i++)
            {
                if (micDeviceChangeUI.options[i].text == AppConfig.Instance.soundMicDeviceSetting)
                {
                    micDeviceChangeUI.value = i;
                    return;
                }
            }
        }

        /// <summary>
        /// A slider value of 0.6 stores sensitivity 60 and sends the raw 0.6 to the voice service
        /// as the mic level.
        /// </summary>
        public void ChangeMicSliderValue(UiSoundSlider slider)
        {
            if (slider == null || slider.SoundSlider == null)
            {
                return;
            }

            float sensitive = slider.SoundSlider.value * SOUND_SLIDER_VALUE_MAX;
            AppConfig.Instance.SetSoundVolumeMicSensitive((int)sensitive);
            SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicLevel(slider.SoundSlider.value);

            float displayValue = slider.SoundSlider.value * SOUND_SLIDER_VALUE_MAX;
            if (slider.SoundText)
            {
                slider.SoundText.text = ((int)displayValue).ToString();
            }
        }

        /// <summary>
        /// Move speed is not written to AppConfig here; it goes only to MoveManager, and the label
        /// shows the raw slider value.
        /// </summary>
        public void ChangeMoveSpeedValue()
        {
            moveSpeedText.text = moveSpeed.value.ToString();
            SingletonMonoBehaviour<MoveManager>.Instance.MoveSpeedRate = moveSpeed.value;
        }

        /// <summary>
        /// AppConfig gets the value × 100 as an integer, while MoveManager gets the raw slider
        /// value as mouse speed.
        /// </summary>
        public void ChangeCemeraAngleSpeed()
        {
            AppConfig.Instance.SetCameraAngleSpeed((int)(cameraAngleSpeed.value * SOUND_SLIDER_VALUE_MAX));
            UpdateCameraAngleSpeedText();
            SingletonMonoBehaviour<MoveManager>.Instance.mouseSpeed = cameraAngleSpeed.value;
        }

        /// <summary>
        /// Toggles between 0 and 1: a stored 0 becomes 1, and any other stored value becomes 0.
        /// </summary>
        public void OnClickCahangeFPSTPS()
        {
            int firstPerson = 0;
            int thirdPerson = 1;
            OnClickCahangeFPSTPS(AppConfig.Instance.camViewType == firstPerson ? thirdPerson : firstPerson);
        }

        /// <summary>
        /// Returns without saving when the value is unchanged or no CameraModeManager exists. A
        /// value outside CameraViewType is still saved, but the camera is not switched.
        /// </summary>
        public void OnClickCahangeFPSTPS(int _cameraViewType)
        {
            if (AppConfig.Instance.camViewType == _cameraViewType)
            {
                return;
            }
            if (!SingletonMonoBehaviour<CameraModeManager>.HasInstance)
            {
                return;
            }

            if (Enum.IsDefined(typeof(CameraViewType), _cameraViewType))
            {
                SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraViewType((CameraViewType)_cameraViewType);
            }
            AppConfig.Instance.SetCameraViewType(_cameraViewType);

            // On the Pike project, the footer view-point button is enabled only in first person.
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                bool isFirstPerson = AppConfig.Instance.camViewType == 0;
                MainMenu.Instance.Bottom.SwitchButtonEnabled(HUDBottom.FooterType.ViewPoint, isFirstPerson);
            }

            // Going to third person shows the player's own nameplate when that option is on and a
            // self avatar exists.
            if (_cameraViewType == 1 && AppConfig.Instance.showPlayerNamePlate
                && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
            {
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(true, true);
            }
        }

        public void OnClickReverseCameraX()
        {
            OnClickReverseCameraX(!AppConfig.Instance.camXReverse);
        }

        /// <summary>
        /// ReverseCam acts as a multiplier on the axis: -1 inverts it and 1 keeps it normal.
        /// </summary>
        public void OnClickReverseCameraX(bool _enable)
        {
            SingletonMonoBehaviour<MoveController>.Instance.ReverseCam.x = _enable ? -1f : 1f;
            AppConfig.Instance.SetReverseCameraX(_enable);
        }

        public void OnClickReverseCameraY()
        {
            OnClickReverseCameraY(!AppConfig.Instance.camYReverse);
        }

        public void OnClickReverseCameraY(bool _enable)
        {
            SingletonMonoBehaviour<MoveController>.Instance.ReverseCam.y = _enable ? -1f : 1f;
            AppConfig.Instance.SetReverseCameraY(_enable);
        }

        public void OnClickMoveMenu()
        {
        }

        /// <summary>
        /// Updates the check mark, the saved setting and, when a self avatar exists, its nameplate.
        /// </summary>
        public void OnClickPlayerNamePlateDisplay(bool _enable)
        {
            checkMarkPlayerNameplate.SetActive(_enable);
            AppConfig.Instance.SetPlayerNameplateDisplay(_enable);
            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.SetNamePlateActive(_enable, true);
        }

        public void OnClickNamePlateDisplay(bool _enable)
        {
            checkMarkNameplate.SetActive(_enable);
            AppConfig.Instance.SetNameplateDisplay(_enable);
            SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(_enable);
        }

        /// <summary>
        /// Turning the callout off also hides chat text already shown on other avatars and on the
        /// player's own avatar; turning it on hides nothing.
        /// </summary>
        public void OnClickChatCalloutDisplay(bool _enable)
        {
            checkMarkChat.SetActive(_enable);
            AppConfig.Instance.SetChatCalloutDisplay(_enable);
            if (!_enable)
            {
                SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetChatHiddenAll();
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.HideChatText();
            }
        }

        /// <summary>
        /// The engine flag is set directly, so the change takes effect at once.
        /// </summary>
        public void OnClickEchoCanceller(bool _enable)
        {
            checkMarkEchoCanceller.SetActive(_enable);
            AppConfig.Instance.SetEchoCanceller(_enable);
            MMVVEngineManager.Instance.echoCancellerEnabled = _enable;
        }

        public void OnClickNoiseSuppression(bool _enable)
        {
            checkMarkNoiseSuppression.SetActive(_enable);
            AppConfig.Instance.SetNoiseSuppression(_enable);
            MMVVEngineManager.Instance.enableNoiseSuppression = _enable;
        }

        public void OnClickGainControl(bool _enable)
        {
        }

        public void OnClickLowLatency(bool _enable)
        {
        }

        public void OnClickTipEffect()
        {
            OnClickTipEffect(!AppConfig.Instance.tipEffect);
        }

        /// <summary>
        /// Index 0 is the on image and index 1 the off image; exactly one of the two is shown.
        /// </summary>
        public void OnClickTipEffect(bool _enable)
        {
            tipEffectImages[1].SetActive(!_enable);
            tipEffectImages[0].SetActive(_enable);
            AppConfig.Instance.SetTipEffect(_enable);
        }

        public void OnClickAutoThumbnail()
        {
            OnClickAutoThumbnail(!AppConfig.Instance.IsThumbnailAuto);
        }

        public void OnClickAutoThumbnail(bool _enable)
        {
            thumbnailAutoImages[1].SetActive(!_enable);
            thumbnailAutoImages[0].SetActive(_enable);
            AppConfig.Instance.SetThumbnailAuto(_enable);
        }

        /// <summary>
        /// The server-backed toggles below only mark IsOverwrite when the AppConfig setter returns
        /// true; the upload happens later, in SaveViewSetting.
        /// </summary>
        public void OnClickOnlineStatusDisp(bool _enable)
        {
            if (AppConfig.Instance.SetOnlineStatusDisplay(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickFriendRequest(bool _enable)
        {
            if (AppConfig.Instance.SetFriendRequest(_enable))
            {
                IsOverwrite = true;
            }
        }

        /// <summary>
        /// The slider fraction times the maximum is cut to an integer: 0.37 with a maximum of 20
        /// gives 7.4, so 7 is stored and applied, and the text reads "7 / 20".
        /// </summary>
        public void ChangeAvatarDisplayNum()
        {
            OtherAvatarManager avatarManager = SingletonMonoBehaviour<OtherAvatarManager>.Instance;
            float displayNum = avatarManager.validAvatarMax * avatarDisplayNum.value;
            AppConfig.Instance.SetAvatarDisplayNum((int)displayNum);
            avatarManager.validAvatarNum = (int)displayNum;
            avatarDisplayNumText.text = string.Format("{0} / {1}", (int)displayNum, avatarManager.validAvatarMax);
        }

        public void OnClickAvatarDisplayPriority(AppConfig.AvatarDisplayPriority value)
        {
            AppConfig.Instance.SetAvatarDisplayPriority(value);
        }

        public void OnClickVoiceChatPriority(AppConfig.VoiceChatPriority value)
        {
            AppConfig.Instance.SetVoiceChatPriority(value);
        }

        /// <summary>
        /// ShowMoveControl forces Show before saving. The MainMenu is found by scene search and its
        /// move button is refreshed only if both exist.
        /// </summary>
        public void OnClickMouseMoveShowHide(AppConfig.MouseMoveShowHide value)
        {
            if (AppConfig.ShowMoveControl)
            {
                value = AppConfig.MouseMoveShowHide.Show;
            }
            AppConfig.Instance.SetMouseMoveShowHide(value);

            MainMenu mainMenu = (MainMenu)FindObjectOfType(typeof(MainMenu));
            if (mainMenu != null && mainMenu.MoveButton != null)
            {
                mainMenu.MoveButton.SetMoveButtonActive();
            }
        }

        public void OnClickLRInputOperation(AppConfig.LRInputOperation value)
        {
            AppConfig.Instance.SetLRInputOperation(value);
        }

        public void OnClickVRLocomotionType(AppConfig.VRLocomotionType value)
        {
            AppConfig.Instance.SetVRLocomotionType(value);
        }

        public void OnClickVRParallelMovementType(AppConfig.VRParallelMovementType value)
        {
            AppConfig.Instance.SetVRParallelMovementType(value);
        }

        public void OnClickVRTurnType(AppConfig.VRTurnType value)
        {
            AppConfig.Instance.SetVRTurnType(value);
        }

        /// <summary>
        /// After saving, the frame rate is applied, with true passed while no room has been
        /// entered.
        /// </summary>
        public void OnClickFrameRate(AppConfig.FrameRate value)
        {
            AppConfig.Instance.SetFrameRate(value);
            AppConfig.Instance.UpdateFrameRate(!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom);
        }

        public void OnClickIntercomSound(bool _enable)
        {
            if (AppConfig.Instance.SetIntercomSound(_enable))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeInfomation(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeInfomation(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeEventOpening(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeEventOpening(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeRecvDirectMessage(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeRecvDirectMessage(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeRecvFriendRequest(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeRecvFriendRequest(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeCircleInvitation(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeCircleInvitation(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        public void OnClickNoticeCircleMembershipAppl(bool _enable)
        {
            if (AppConfig.Instance.SetNoticeCircleMembershipAppl(_enable, false))
            {
                IsOverwrite = true;
            }
        }

        /// <summary>
        /// The tab handlers show only the group stored under the given prefix; PUSH_ never gets a
        /// group in Initialize, so that tab shows no rows unless a group was added for it.
        /// </summary>
        public void OnClickTab_System()
        {
            SetOptionUIObjectActive(SYSTEM_);
        }

        public void OnClickTab_Camera()
        {
            SetOptionUIObjectActive(CAMERA_);
        }

        public void OnClickTab_Sound()
        {
            SetOptionUIObjectActive(SOUND_);
        }

        public void OnClickTab_PushNotification()
        {
            SetOptionUIObjectActive(PUSH_);
        }

        public void OnClickTab_Product()
        {
            SetOptionUIObjectActive(PRODUCT_);
        }

        /// <summary>
        /// Rescans OptionContent, applying the device and Life exclusions again, and shows only
        /// tutorial rows whose fifth name character equals the sub-tab number, for example
        /// "tut_2Intro" for Tutorial2. Every other child is hidden, and the tutorial group is
        /// replaced with the matching rows.
        /// </summary>
        public void OnClickTab_SubTutorial(TutorialSubTab tab)
        {
            pageMax = 0;
            SubTab = tab;
            SetOptionUIObjectActive(TUTORIAL_);

            if (OptionContent == null)
            {
                return;
            }

            List<GameObject> tutorialObjects = new List<GameObject>();
            foreach (Transform child in OptionContent)
            {
                GameObject obj = child != null ? child.gameObject : null;
                if (obj == null)
                {
                    continue;
                }

                if (IsIgnoredByDevice(obj))
                {
                    obj.SetActive(false);
                    continue;
                }

                if (AppConfig.projectId == AppConfig.ProjectId.Life && projectLifeIgnoreOptionObjects.Contains(obj))
                {
                    obj.SetActive(false);
                }
                else if (GetPrefix(obj.name).Equals(TUTORIAL_))
                {
                    int subTabNumber = (int)SubTab;
                    if (obj.name.Substring(4, 1) == subTabNumber.ToString())
                    {
                        tutorialObjects.Add(obj);
                        obj.SetActive(true);
                        // Each matching row counts as one page of the tutorial popup.
                        pageMax++;
                    }
                    else
                    {
                        obj.SetActive(false);
                    }
                }
                else
                {
                    obj.SetActive(false);
                }
            }

            if (tutorialObjects.Count > 0)
            {
                optionObjectGroups[TUTORIAL_] = tutorialObjects;
            }
        }

        /// <summary>
        /// Does nothing on the Pike project. The popup gets the current sub-tab, the page count
        /// from the last OnClickTab_SubTutorial and the page to start on.
        /// </summary>
        public void OnClickTutorialPopUp(int page)
        {
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                return;
            }
            PopupTutrial popup = (PopupTutrial)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/TutrialPopup", false, false);
            popup.Initialize((int)SubTab, pageMax, page, false);
        }

        /// <summary>
        /// Every group is shown or hidden by whether its key equals _sign; the low-latency row is
        /// hidden on every tab change.
        /// </summary>
        private void SetOptionUIObjectActive(string _sign)
        {
            foreach (KeyValuePair<string, List<GameObject>> group in optionObjectGroups)
            {
                if (group.Value == null)
                {
                    continue;
                }
                bool active = group.Key == _sign;
                foreach (GameObject obj in group.Value)
                {
                    obj.SetActive(active);
                }
            }
            lowLatencyObject.SetActive(false);
        }

        public void OnClickRespawn()
        {
            // Warps the player to the fixed point (0, 30, 0).
            SingletonMonoBehaviour<MoveManager>.Instance.SetWarpMove(new Vector3(0f, 30f, 0f));
        }

        public void OnClickComeBackLogin()
        {
            SingletonMonoBehaviour<Delta.Core.Utility.SceneManager>.Instance.ChangeStartScene();
            ThumbnailManager.Instance.ThumbnailManageClean();
        }

        /// <summary>
        /// Only for smartphones; relies on moveControllerSmartphone set in Initialize. The eye mode
        /// switch starts as a coroutine, and post-processing is turned off at once.
        /// </summary>
        public void OnClickChangeTwoEyes()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Smartphone)
            {
                return;
            }
            StartCoroutine(ChangeEyeMode());
            IW_BridgeGimmick.PostProcessEnable(false);
        }

        public void OnClikcExit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Unity loads an XR device by name on the next frame, so the coroutine waits one frame
        /// before enabling XR and then hides and disables the touch movement controls.
        /// </summary>
        private IEnumerator ChangeEyeMode()
        {
            XRSettings.LoadDeviceByName(CARDBOARD);
            moveControllerSmartphone.SetActiveCameraControllWithCinemachine(false);
            yield return null;
            XRSettings.enabled = true;
            moveControllerSmartphone.SetActiveObject(false);
            moveControllerSmartphone.EnableControl = false;
        }

        /// <summary>
        /// Exactly one of the two menus is active: the category menu for Category, the option list
        /// for any other type.
        /// </summary>
        public void SetOptionMenu(Type type)
        {
            bool isCategory = type == Type.Category;
            CategoryMenu.SetActive(isCategory);
            OptionMenu.SetActive(!isCategory);
        }

        /// <summary>
        /// Copies the server-side settings from AppConfig over the default request parameters and
        /// sends them. With no AppConfig it returns without calling either delegate.
        /// </summary>
        public static void SaveOption(Action<OptionSaveDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            AppConfig config = AppConfig.Instance;
            if (config == null)
            {
                return;
            }

            OptionSaveRequestParam requestParam = OptionSaveContainer.GetDefaultRequestParam();
            requestParam.onlinePublicStatus = config.showOnlineStatus;
            requestParam.friendPublicStatus = config.friendRequest;
            requestParam.receiveToAll = config.notification.infomation;
            requestParam.receiveOpenTicketRoom = config.notification.eventOpening;
            requestParam.receiveDirectMessage = config.notification.recvDirectMessage;
            requestParam.receiveFriendRequest = config.notification.recvFriendRequest;
            requestParam.receiveInviteCircle = config.notification.circleInvitation;
            requestParam.receiveCircleRequest = config.notification.circleMembershipAppl;
            SaveOption(requestParam, successDelg, errorDelg);
        }

        /// <summary>
        /// Posts to "option/save" and expects a JSON reply; the reply is parsed only when a success
        /// delegate is given, and errors go to errorDelg.
        /// </summary>
        public static void SaveOption(OptionSaveRequestParam requestParam, Action<OptionSaveDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            BaseRequestData requestData = OptionSaveContainer.GetRequestData(requestParam);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("option/save", WebRequestManager.ReceiveType.Json, (WWWForm)requestData, () =>
            {
                if (successDelg != null)
                {
                    OptionSaveResponse response = OptionSaveContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    successDelg(response.__dat);
                }
            }, errorDelg);
        }

        /// <summary>
        /// Fetches the stored settings from "option/load"; as with saving, the reply is parsed only
        /// when a success delegate exists.
        /// </summary>
        public static void LoadOption(Action<OptionLoadDat> successDelg, Action<int, ErrorContainer> errorDelg = null)
        {
            BaseRequestData requestData = OptionLoadContainer.GetRequestData();
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("option/load", WebRequestManager.ReceiveType.Json, (WWWForm)requestData, () =>
            {
                if (successDelg != null)
                {
                    OptionLoadResponse response = OptionLoadContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    successDelg(response.__dat);
                }
            }, errorDelg);
        }

        /// <summary>
        /// The server's flags use 1 for on or public; every other value, including 0 and negatives,
        /// reads as false.
        /// </summary>
        public static bool IsEnable(int value)
        {
            return value == 1;
        }

        public static bool IsPublic(int value)
        {
            return value == 1;
        }

        public void OnClickProduct_Ticket()
        {
            // Each product link opens its URL from ProductURL in a full-screen webview, with no
            // extra callbacks.
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.Ticket, null, null, null);
        }

        public void OnClickProduct_TermsOfService()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.TermsOfService, null, null, null);
        }

        public void OnClickProduct_PrivacyPolicy()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.PrivacyPolicy, null, null, null);
        }

        public void OnClickProduct_Tokutei()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.Tokutei, null, null, null);
        }

        public void OnClickProduct_License()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.License_windows, null, null, null);
        }

        public void OnClickProduct_Debugger()
        {
            // Shows the debug panel only when the debugger instance exists.
            if (SRDebug.Instance != null)
            {
                SRDebug.Instance.ShowDebugPanel(true);
            }
        }

        public void OnClickProduct_Delele()
        {
            PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountDeletePopup", false, false);
        }
    }
}
