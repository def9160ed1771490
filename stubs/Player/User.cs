// Stand-in for the user at the player's screen: the Player's --press and --type arguments, done in order, each once
// its object has been active for a frame. --press NAME[/child/path] presses that object's button as a click would:
// a collider button (UiColliderBase) gets ButtonAction_play, a UI Button its onClick, a UI Toggle is turned on or off,
// a world gimmick a click (the user points at it from the camera: Click). --press NAME[/path].Method
// presses a button whose click the scene wires to that method of the object (the plain prefabs leave such buttons
// out). --press NAME[/path]=LABEL presses, among the rows of one name there (a list's cloned rows), the one labelled LABEL.
// A button of a world gimmick's operation UI is pressed as a UI Button. --type NAME[/path]=TEXT types TEXT into that
// InputField. NAME is an object's name, with or without the "(Clone)" an instantiated prefab gets. --type NAME[/path]=VALUE on a Slider drags it to VALUE; with .Method (NAME[/path].Method=VALUE)
// its change also goes where the scene wires it: to that method of a component above the slider, given the component above
// the slider that the method takes (the page's sound rows). A slider on screen is logged when it shows a new value.
// --wait SECONDS: the user is away (reading mail) for that long. --choose FILE: the user picks FILE in the next file dialog
// that opens (the dialog stand-in's StandInChoices; without it a dialog answers "cancelled").
// --hold KEY[+KEY...]=SECONDS: the user holds those keys (KeyCode names, e.g. W or LeftShift+C) for that long, then releases them; a press or release
// is put down after the frame's updates, so every script sees it once, in the next frame, as the engine would.
// What the user sees of the world: a synchronised gimmick that moves (a lift rising) is logged with where it now is,
// another user's chat camera picture (voice chat), a panel's picture (a shared camera or a PDF page on its image) and the
// share popup's picture with their size and the colour at their centre whenever either changes, a web view's address
// whenever it changes, an avatar's motion (its animation manager's state, an
// emote or back to idle) whenever it changes, and an avatar (the own one and the others') once it stands still at a new
// place (its model's feet); a light whose intensity or colour changes (a timeline playing it) with its new values; the
// ranking window (a popup's or a world ranking board's rows) and the point window whenever their texts change, the
// intercom's and the other popups (the avatar detail and a room's detail among them), a world gimmick's operation UI
// (the OBS panel) and a private-status bar (the no-speaking area's) when they open and the toast's messages, with their texts; the account deletion popup (its delete
// button on or off), the loudspeaker list (who holds each mic), the avatar terms (each term's mark, the box ticked or
// not), the waiting popup and the title's voice parameters when they open or change and when they close; another user's
// chat balloon and each new row of the chat log; the camera mode and the world the user is in when they change; a world
// monitor when its screen starts playing a video, with the video's URL; an OBS monitor's stream address and which of its
// camera set-ups' objects are active, and its selfie camera, when they change; the title's network test: its progress line and
// each row of its log when it shows something new (a step, its result, the speed, the verdict), without the dots that
// run while a step waits; the developer's debug view when it comes up and when its panel opens. The views a world
// gimmick opens: the full-screen image's and Pike's PDF popup's pictures, the PDF viewer's and the share popup's page,
// and the 3D view (what its camera shows, on which background). A name plate's face picture whenever it shows a new one;
// a profile's cast badge when it comes or goes; the room around the user whenever it enters one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public sealed class User : MonoBehaviour
    {
        /// <summary>"press", "type", "wait" or "hold"; the object's path (or the seconds, or the key); the text typed (or the seconds held).</summary>
        public readonly Queue<string[]> Steps = new Queue<string[]>();
        GameObject seen;
        float away = -1;
        Action keys;
        readonly Dictionary<ImageDistribution.WebCamImage, Color32> cameras = new Dictionary<ImageDistribution.WebCamImage, Color32>();
        readonly Dictionary<IwSdk.Component.Gimmick.IW_GimmickSynchronize, Vector3> gimmicks = new Dictionary<IwSdk.Component.Gimmick.IW_GimmickSynchronize, Vector3>();
        readonly Dictionary<Image, string> panels = new Dictionary<Image, string>();
        readonly Dictionary<Vuplex.WebView.BaseWebViewPrefab, string> webViews = new Dictionary<Vuplex.WebView.BaseWebViewPrefab, string>();
        readonly Dictionary<Delta.Avatar.AnimationManager, Delta.Avatar.AnimationManager.AnimationType> motions = new Dictionary<Delta.Avatar.AnimationManager, Delta.Avatar.AnimationManager.AnimationType>();
        readonly Dictionary<object, Vector3[]> avatars = new Dictionary<object, Vector3[]>();
        Delta.Device.CameraMode cameraMode = Delta.Device.CameraMode.None;
        readonly Dictionary<Slider, float> sliders = new Dictionary<Slider, float>();
        readonly Dictionary<Component, string> chats = new Dictionary<Component, string>();
        readonly Dictionary<Light, (float, Color)> lights = new Dictionary<Light, (float, Color)>();
        readonly Dictionary<Component, string> notices = new Dictionary<Component, string>();
        IwSdk.Component.Gimmick.World.IW_World world;
        readonly Dictionary<string, string> monitors = new Dictionary<string, string>();
        readonly Dictionary<Transform, string> testRows = new Dictionary<Transform, string>();
        string view3D;
        readonly Dictionary<Component, Texture2D> faces = new Dictionary<Component, Texture2D>();
        readonly Dictionary<Component, bool> castBadges = new Dictionary<Component, bool>();
        string room;
        readonly Dictionary<int, (string, string)> popups = new Dictionary<int, (string, string)>();
        readonly Dictionary<Component, string[]> obsMonitors = new Dictionary<Component, string[]>();

        void LateUpdate()
        {
            keys?.Invoke();
            keys = null;
            if (Delta.Device.CameraModeManager.CurrentCameraMode != cameraMode)
                Debug.Log("Player: the user sees through the " + (cameraMode = Delta.Device.CameraModeManager.CurrentCameraMode) + " camera");
            if (IwSdk.Component.Gimmick.World.IW_World.GetWorld() != world && (world = IwSdk.Component.Gimmick.World.IW_World.GetWorld()) != null)
                Debug.Log("Player: the user sees the world " + world.name + " (" + world.gameObject.scene.name + ")");
            foreach (var g in IwSdk.Component.Gimmick.IW_GimmickSynchronize.SyncList.Where(g => g != null))
            {
                if (gimmicks.TryGetValue(g, out var was) && was != g.transform.position) Debug.Log("Player: the user sees " + g.name + " at " + g.transform.position);
                gimmicks[g] = g.transform.position;
            }
            foreach (var cam in (ImageDistribution.ImageDistributionServiceManager.getInstance?.webCamImages.Values ?? Enumerable.Empty<ImageDistribution.WebCamImage>()).Where(c => c != null && c.voiceChatInfo != null && !c.voiceChatInfo.isSelfPlayer && c.image?.sprite != null))
            {
                var texture = cam.image.sprite.texture;
                var colour = (Color32)texture.GetPixel(texture.width / 2, texture.height / 2);
                if (cameras.TryGetValue(cam, out var was) && was.Equals(colour)) continue;
                cameras[cam] = colour;
                Debug.Log("Player: the user sees the chat camera of " + cam.voiceChatInfo.userBaseInfoDisplayController.uuid + ": " + texture.width + "x" + texture.height + ", colour " + colour.r + "," + colour.g + "," + colour.b);
            }
            // the world's panels and the share popup's screen, the full-screen image and Pike's PDF popup's pages
            var screens = FindObjectsOfType<Delta.Ui.GameMenu.ShareContent.ShareContentPopup>().SelectMany(p => p.GetComponentsInChildren<Image>().Where(i => i.name == "screen_"))
                .Concat(FindObjectsOfType<Delta.Ui.Common.Popup_FullScreenTexture>().Select(p => p.Replace))
                .Concat(FindObjectsOfType<Delta.Ui.Common.PopupCommonPDF>().SelectMany(p => new[] { p.LeftPage, p.RightPage }));
            foreach (var panel in FindObjectsOfType<IwSdk.Component.Gimmick.Gadget.IW_Thumbnail>().Select(t => t.GetComponent<Image>()).Concat(screens))
            {
                var picture = panel?.sprite?.texture;
                if (picture == null) continue;
                var seen = " show a " + picture.width + "x" + picture.height + " picture, " + picture.GetPixel(picture.width / 2, picture.height / 2) + " at its centre";
                if (panels.TryGetValue(panel, out var was) && was == seen) continue;
                panels[panel] = seen;
                var popup = panel.GetComponentInParent<Delta.Ui.Common.PopupBase>();
                Debug.Log("Player: the user sees " + (popup is Delta.Ui.GameMenu.ShareContent.ShareContentPopup ? "the share popup" : popup != null ? popup.name.Replace("(Clone)", "") + "/" + panel.name : panel.name) + seen);
            }
            foreach (var viewer in FindObjectsOfType<Paroxe.PdfRenderer.PDFViewer>().Where(v => v.Document != null))
            {
                var page = viewer.Document.GetPageSize(viewer.CurrentPageIndex);
                var seen = " page " + (viewer.CurrentPageIndex + 1) + " of " + viewer.Document.GetPageCount() + " (" + page.x + "x" + page.y + ")";
                if (notices.TryGetValue(viewer, out var was) && was == seen) continue;
                notices[viewer] = seen;
                Debug.Log("Player: the user sees the PDF viewer on" + seen);
            }
            foreach (var pdf in FindObjectsOfType<Delta.Ui.GameMenu.ShareContent.PdfContentViewer>())
            {
                var page = pdf.transform.Find("screen_").GetComponent<Image>().sprite?.texture;
                if (page == null) continue;
                var seen = " page " + pdf.transform.Find("curPageText").GetComponent<Text>().text + " of " + pdf.transform.Find("maxPageText").GetComponent<Text>().text + " (" + page.width + "x" + page.height + ")";
                if (notices.TryGetValue(pdf, out var was) && was == seen) continue;
                notices[pdf] = seen;
                Debug.Log("Player: the user sees the share popup's PDF on" + seen);
            }
            var eye = Delta.Device.DeviceTypeManager.HasInstance ? Delta.Device.DeviceTypeManager.Instance.Camera_ : null;
            string shown = Delta.Ui.Common.Ui3DView.instance == null || eye == null || eye.clearFlags != CameraClearFlags.SolidColor ? null : string.Join(", ", FindObjectsOfType<Transform>()
                .Where(t => (eye.cullingMask & 1 << t.gameObject.layer) != 0 && t.gameObject.layer != 0).Select(t => t.name)) + " on " + eye.backgroundColor;
            if (shown != null && shown != view3D) Debug.Log("Player: the user sees the 3D view of " + shown);
            view3D = shown;
            foreach (var view in FindObjectsOfType<Vuplex.WebView.BaseWebViewPrefab>())
            {
                var url = (view.WebView as Vuplex.WebView.StandInWebView)?.Url;
                if (url == null || webViews.TryGetValue(view, out var was) && was == url) continue;
                webViews[view] = url;
                Debug.Log("Player: the user sees a web view of " + url);
            }
            foreach (var avatar in FindObjectsOfType<Delta.Avatar.AnimationManager>())
            {
                var motion = Enum.GetValues(typeof(Delta.Avatar.AnimationManager.AnimationType)).Cast<Delta.Avatar.AnimationManager.AnimationType>().FirstOrDefault(avatar.IsCurrentState);
                if (motions.TryGetValue(avatar, out var was) && was != motion)
                    Debug.Log("Player: the user sees " + (avatar.GetComponentInParent<Delta.Avatar.OtherPlayer>() != null ? "the avatar of " + avatar.GetComponentInParent<Delta.Network.RealTime.MunObjSync>()?.CharacterID : "its own avatar") + " in " + motion);
                motions[avatar] = motion;
            }
            var seenAvatars = FindObjectsOfType<Delta.Network.RealTime.MunObjSync>().Where(a => a.AvatarObjTransform != null)
                .ToDictionary(a => (object)a, a => (a.GetPlayerName() + "'s avatar", a.AvatarObjTransform.position));
            if (Delta.Device.MoveManager.HasInstance && Delta.Device.MoveManager.Instance.AvatarPosTransform != null)
                seenAvatars[this] = ("own avatar", Delta.Device.MoveManager.Instance.AvatarPosTransform.position);
            foreach (var a in seenAvatars)
            {
                var pos = a.Value.Item2;
                if (!avatars.TryGetValue(a.Key, out var was)) avatars[a.Key] = was = new[] { pos, new Vector3(0, float.NaN, 0) };
                if (pos == was[0] && pos != was[1]) Debug.Log("Player: the user sees " + a.Value.Item1 + " at " + (was[1] = pos));
                was[0] = pos;
            }
            foreach (var slider in FindObjectsOfType<Slider>())
            {
                if (sliders.TryGetValue(slider, out var was) && was != slider.value)
                    Debug.Log("Player: the user sees " + slider.transform.parent?.name + "/" + slider.name + " at " + slider.value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                sliders[slider] = slider.value;
            }
            // Chat: another user's balloon over its avatar whenever its text changes, and each new row of the chat log.
            foreach (var balloon in FindObjectsOfType<Delta.Ui.World.TextChatText>())
            {
                var said = balloon.GetComponentInChildren<Text>()?.text;
                if (said != null && (!chats.TryGetValue(balloon, out var was) || was != said))
                    Debug.Log("Player: the user sees " + balloon.GetComponentInParent<Delta.Network.RealTime.MunObjSync>()?.GetPlayerName() + " say \"" + said + "\"");
                chats[balloon] = said;
            }
            foreach (var row in FindObjectsOfType<Delta.Ui.GameMenu.UiRTLogNode>().Where(r => !chats.ContainsKey(r)))
            {
                chats[row] = row.GetLogNodeData().text;
                Debug.Log("Player: the user sees " + row.GetLogNodeData().account_name + " say \"" + chats[row] + "\" in the chat log");
            }
            foreach (var light in FindObjectsOfType<Light>())
            {
                var shine = (light.intensity, light.color);
                if (lights.TryGetValue(light, out var was) && !was.Equals(shine)) Debug.Log("Player: the user sees " + light.name + " shine at intensity " + light.intensity.ToString("0.00") + ", " + light.color);
                lights[light] = shine;
            }
            foreach (var monitor in Delta.Ui.World.VideoSelector.PlayersEx)
            {
                var player = monitor.Value.screen?.Player;
                string url = player != null && player.Control.IsPlaying() ? monitor.Value.Path : null;
                if (url != null && (!monitors.TryGetValue(monitor.Key, out var was) || was != url)) Debug.Log("Player: the user sees " + monitor.Key + " play " + url);
                monitors[monitor.Key] = url;
            }
            foreach (var obs in FindObjectsOfType<IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS>())
            {
                var seen = new[] { " stream " + obs.GetComponentInChildren<UnityEngine.Video.VideoPlayer>(true)?.url, " show the selfie camera " + obs.SelfieCamera?.name,
                    "'s camera set-up objects active: " + string.Join(", ", obs.obsCameraActiveData_.SelectMany(d => d.activeObjects_).Distinct().Where(o => o.activeSelf).Select(o => o.name)) };
                if (obsMonitors.TryGetValue(obs, out var was))
                    foreach (var change in seen.Where((line, i) => line != was[i])) Debug.Log("Player: the user sees " + obs.name + change);
                obsMonitors[obs] = seen;
            }
            foreach (var test in FindObjectsOfType<Delta.Ui.Common.NetworkTest.NetworkTestPopup>())
            {
                var log = test.transform.Find("ScrollView/Viewport/Content");
                foreach (var row in new[] { test.transform.Find("Progress") }.Concat(Enumerable.Range(0, log?.childCount ?? 0).Select(i => log.GetChild(i))).Where(r => r != null))
                {
                    var texts = row.GetComponentsInChildren<Text>().Select(t => System.Text.RegularExpressions.Regex.Replace(t.text ?? "", "<[^>]*>", "").Replace("\n", " ").Trim()).Where(t => t.Trim('.') != "");
                    string line = string.Join(" ", texts);
                    if (line == "" || testRows.TryGetValue(row, out var was) && was == line) continue;
                    testRows[row] = line;
                    Debug.Log("Player: the user sees the network test: " + line);
                }
            }
            // The account deletion popup, the loudspeaker list, the avatar terms, the waiting popup and the title's voice
            // parameters: what they show when they open or change, and their closing (below).
            var open = FindObjectsOfType<Delta.Ui.Common.PopupBase>().Where(p => p is Delta.Ui.GameMenu.PopupDeleteAccount
                || p is Delta.Ui.GameMenu.PopupLoudspeakerMicrophoneAdded || p is Delta.Ui.GameMenu.AvatarTermsOfService
                || p is Delta.Ui.GameMenu.WaitingForAvatarLoadingPopup || p is Delta.Ui.Title.DebugVoiceChatParam).ToList();
            // The other popups, the intercom's, the OBS panel and the private-status bars when they open, the ranking and point windows and the toast whenever their texts change.
            var notes = FindObjectsOfType<Delta.Ui.Common.PopupBase>().Except(open).Cast<Component>().Concat(FindObjectsOfType<Delta.Ui.Common.PopupBaseIntercom>()).Concat(FindObjectsOfType<IW_BridgeGimmickUI>()).Concat(FindObjectsOfType<Delta.Ui.GameMenu.PrivateInfoMenuBase>())
                .Concat(FindObjectsOfType<Delta.Ui.Common.ToastMessageManager>().Select(t => t.GetComponentInChildren<Text>()).Where(t => t != null));
            foreach (var note in notes)
            {
                string texts = string.Join(" | ", note.GetComponentsInChildren<Text>().Select(t => (t.text ?? "").Replace("\n", " ")).Where(t => t != ""));
                if (notices.TryGetValue(note, out var was) && (was == texts || !(note is Text || note is Delta.Ui.Common.RankingWindow || note is Delta.Ui.Common.PointWindow))) continue;
                notices[note] = texts;
                Debug.Log("Player: the user sees " + (note is Text ? "the toast" : note.GetComponent<Delta.Ui.Common.RankingUIController>() != null ? "the world's ranking board" : note.name.Replace("(Clone)", "")) + (texts == "" ? "" : ": " + texts));
            }
            // The developer's debug view: its opening button when it comes up, its frame rate line when the user opens it.
            foreach (var debug in FindObjectsOfType<Delta.Core.Utility.DebugInformation2>().Where(d => d.initialized))
            {
                string state = debug.Fps.gameObject.activeInHierarchy ? "open" : "closed";
                if (notices.TryGetValue(debug, out var was) && was == state) continue;
                notices[debug] = state;
                Debug.Log("Player: the user sees the debug view" + (state == "open" ? ": " + debug.Fps.text.Replace("\n", ", ") : "'s opening button"));
            }
            // The profile image: a name plate's face picture; the host functions: a profile's cast badge; the room entered.
            foreach (var sync in FindObjectsOfType<Delta.Network.RealTime.MunObjSync>())
            {
                var face = sync.GetFacePicture()?.sprite?.texture;
                if (face == null || faces.TryGetValue(sync, out var was) && was == face) continue;
                faces[sync] = face;
                Debug.Log("Player: the user sees " + sync.GetPlayerName() + "'s face picture: " + face.width + "x" + face.height);
            }
            foreach (var profile in FindObjectsOfType<Delta.Ui.GameMenu.ProfilePopup>().Where(p => p.userBaseInfoDisplayController.StaffCastIcon != null && p.userBaseInfoDisplayController.uuid != ""))
            {
                bool cast = profile.userBaseInfoDisplayController.StaffCastIcon.activeSelf;
                if (castBadges.TryGetValue(profile, out var was) && was != cast)
                    Debug.Log("Player: the user sees " + profile.userBaseInfoDisplayController.name + "'s profile " + (cast ? "with" : "without") + " the cast badge");
                castBadges[profile] = cast;
            }
            var inRoom = RoomInfoManager.HasInstance ? RoomInfoManager.Instance.roomInfo : null;
            if (inRoom?.roomUuid != room && (room = inRoom?.roomUuid) != null) Debug.Log("Player: the user sees " + inRoom.roomName + " around them (" + room + ")");
            // (kept by instance id: a closed popup is destroyed, and a destroyed object equals nothing; a popup is shown from
            // its second frame on, once its own scripts have set it up)
            foreach (var popup in open)
            {
                var shows = (popup.name.Replace("(Clone)", ""), Shows(popup));
                if (popups.TryGetValue(popup.GetInstanceID(), out var was) && was.Item2 != shows.Item2) Debug.Log("Player: the user sees " + shows.Item1 + (shows.Item2 == "" ? "" : ": " + shows.Item2));
                popups[popup.GetInstanceID()] = was.Item1 == null ? (shows.Item1, null) : shows;
            }
            foreach (var gone in popups.Keys.Where(id => !open.Any(p => p.GetInstanceID() == id)).ToList())
            {
                if (popups[gone].Item2 != null) Debug.Log("Player: the user sees " + popups[gone].Item1 + " close");
                popups.Remove(gone);
            }
        }

        static string Shows(Delta.Ui.Common.PopupBase popup)
        {
            switch (popup)
            {
                case Delta.Ui.GameMenu.PopupDeleteAccount delete:
                    return "its delete button " + (delete.GetComponentInChildren<Button>().interactable ? "on" : "off");
                case Delta.Ui.GameMenu.PopupLoudspeakerMicrophoneAdded list:
                    return string.Join(" | ", list.GetComponentsInChildren<Delta.Ui.GameMenu.NodeLoudspeakerMicrophoneAdded>().Select((n, i) => "mic " + (i + 1) + " "
                        + (n.frameType == Delta.Ui.GameMenu.NodeLoudspeakerMicrophoneAdded.FrameType.None ? "free" : "held by " + (n.frameType == Delta.Ui.GameMenu.NodeLoudspeakerMicrophoneAdded.FrameType.Self ? "the user" : n.character_name))));
                case Delta.Ui.GameMenu.AvatarTermsOfService terms:
                    // each term's row shows its mark (OK, OK2 or NG); the box the user ticks to agree
                    var rows = Enumerable.Range(0, terms.transform.childCount).Select(terms.transform.GetChild).Where(r => r.Find("NG") != null);
                    return string.Join(", ", rows.Select(r => r.name + " " + string.Join("", Enumerable.Range(0, r.childCount).Select(r.GetChild).Where(m => m.gameObject.activeSelf).Select(m => m.name))))
                        + (terms.GetComponentsInChildren<Image>().Any(i => i.name == "CheckMark") ? ", ticked" : ", not ticked");
                default:
                    return "";
            }
        }

        void Update()
        {
            if (Steps.Count == 0) return;
            var step = Steps.Peek();
            if (step[0] == "wait" || step[0] == "hold")
            {
                bool hold = step[0] == "hold";
                var held = hold ? step[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray() : new KeyCode[0];
                if (away < 0)
                {
                    away = Time.time + float.Parse(step[hold ? 2 : 1], System.Globalization.CultureInfo.InvariantCulture);
                    if (hold) { keys = () => { foreach (var key in held) StandInInput.SetKey(key, true); }; Debug.Log("Player: the user holds " + step[1]); }
                }
                if (Time.time < away) return;
                Steps.Dequeue();
                away = -1;
                if (hold) keys = () => { foreach (var key in held) StandInInput.SetKey(key, false); };
                Debug.Log(hold ? "Player: the user releases " + step[1] + " after " + step[2] + " s" : "Player: the user is back after " + step[1] + " s");
                return;
            }
            if (step[0] == "choose")
            {
                SFB.StandaloneFileBrowser.StandInChoices.Enqueue(System.IO.Path.GetFullPath(step[1]));
                Steps.Dequeue();
                Debug.Log("Player: the user will choose " + step[1] + " in the next file dialog");
                return;
            }
            string path = step[1], method = null, label = null;
            int eq = path.IndexOf('=');
            if (eq >= 0) { label = path.Substring(eq + 1); path = path.Substring(0, eq); }
            int dot = path.LastIndexOf('.');
            if (dot > path.LastIndexOf('/')) { method = path.Substring(dot + 1); path = path.Substring(0, dot); }
            var go = Find(path);
            if (go != null && label != null)
                go = Enumerable.Range(0, go.transform.parent.childCount).Select(go.transform.parent.GetChild)
                    .FirstOrDefault(row => row.name == go.name && row.GetComponentInChildren<Text>()?.text == label)?.gameObject;
            // A popup just opened gets its first frame before the user acts on it.
            if (go == null || go != seen) { seen = go; return; }
            Steps.Dequeue();
            seen = null;
            Debug.Log("Player: the user " + (step[0] == "type" ? "types \"" + step[2] + "\" into " : "presses ") + step[1]);
            if (step[0] == "type" && go.GetComponent<Slider>() is Slider slider)
            {
                slider.value = float.Parse(step[2], System.Globalization.CultureInfo.InvariantCulture);
                var target = method == null ? null : go.GetComponentsInParent<MonoBehaviour>().First(c => c.GetType().GetMethod(method) != null);
                var call = target?.GetType().GetMethod(method);
                call?.Invoke(target, Array.ConvertAll(call.GetParameters(), p => (object)go.GetComponentInParent(p.ParameterType)));
            }
            else if (step[0] == "type")
                go.GetComponent<InputField>().text = step[2];
            else if (method != null)
            {
                var target = go.GetComponents<MonoBehaviour>().First(c => c.GetType().GetMethod(method, Type.EmptyTypes) != null);
                target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
            }
            else if (go.GetComponent<Delta.Ui.Common.UiColliderBase>() is Delta.Ui.Common.UiColliderBase collider)
                collider.ButtonAction_play();
            else if (go.GetComponentInParent<IwSdk.Component.Gimmick.IW_GimmickBase>() != null && go.GetComponent<Button>() == null)
                Click(go);
            else if (go.GetComponent<Toggle>() is Toggle toggle)
                toggle.isOn = !toggle.isOn;
            else
                go.GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// A world object: the user points at it from the camera and clicks, as a hand's trigger does: the world bridge
        /// selects the gimmick its ray hits first (within the gimmick's distance) and runs its INTERACT triggers.
        /// </summary>
        static void Click(GameObject go)
        {
            var bridge = Delta.VtClient.IW_Bridge.Instance.BridgeGimmick;
            var eye = Delta.Device.DeviceTypeManager.Instance.Camera_.transform.position;
            var box = go.GetComponent<BoxCollider>();
            var at = box != null ? go.transform.position + Vector3.Scale(box.center, go.transform.lossyScale) : go.transform.position;
            bridge.UpdateGimmickSelect(new Ray(eye, at - eye), false, out _, Delta.Device.HandControllerBase.HandType.R);
            if (!bridge.UpdateGimmickExecute(Delta.Device.HandControllerBase.HandType.R)) Debug.Log("Player: nothing happens");
        }

        static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            string name = slash < 0 ? path : path.Substring(0, slash);
            foreach (var t in FindObjectsOfType<Transform>())
            {
                if (t.name != name && t.name != name + "(Clone)") continue;
                var found = slash < 0 ? t : t.Find(path.Substring(slash + 1));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }
    }
}
