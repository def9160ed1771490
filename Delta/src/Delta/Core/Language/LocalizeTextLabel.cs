namespace Delta.Core.Language
{
    /// <summary>
    /// 画面ごとの UI テキストのラベル一覧
    /// Each TEXT_UI_* enum lists, in the order of the screen's localizeTexts array, the labels of
    /// the UI text table for that screen's Text components; LocalizeTextManager.SetUITexts pairs
    /// them by index. The labels are rows of the UI text table that comes with each screen's
    /// prefab, and no code here names one, so the lists are empty and SetUITexts leaves the
    /// prefab's own texts as they are.
    /// </summary>
    public static class LocalizeTextLabel
    {
        public enum TEXT_UI_AREADETAIL
        {
        }

        public enum TEXT_UI_AVATARLISTVIEWPOPUP
        {
        }

        public enum TEXT_UI_AVATARTERMSOFSERVICE
        {
        }

        public enum TEXT_UI_DOCUMENTFILEOPERATION
        {
        }

        public enum TEXT_UI_EDITMENUCANVAS
        {
        }

        public enum TEXT_UI_FILTERICON
        {
        }

        public enum TEXT_UI_GIMMICKSETTINGPOPUP
        {
        }

        public enum TEXT_UI_LOADSCREEN
        {
        }

        public enum TEXT_UI_MOVEBOOTHICON
        {
        }

        public enum TEXT_UI_MOVEBOOTHWINDOW
        {
        }

        public enum TEXT_UI_NAMECHANGEPOPUP
        {
        }

        public enum TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP
        {
        }

        public enum TEXT_UI_NEWACCOUNTENTRYPOPUP
        {
        }

        public enum TEXT_UI_NEWACCOUNTENTRYVERIFICATIONPOPUP
        {
        }

        public enum TEXT_UI_NODEAREA
        {
        }

        public enum TEXT_UI_NOWLOADING3D
        {
        }

        public enum TEXT_UI_OPTION
        {
        }

        public enum TEXT_UI_PHOTOSAVEPOPUP
        {
        }

        public enum TEXT_UI_PHOTOSHAREVROIDPOPUP
        {
        }

        public enum TEXT_UI_PIXIVCAMERAUI
        {
        }

        public enum TEXT_UI_POPUPCOMMON2BUTTON
        {
        }

        public enum TEXT_UI_POPUPCOMMON3BUTTON
        {
        }

        public enum TEXT_UI_POPUPCOMMONOK
        {
        }

        public enum TEXT_UI_POPUPFULLSCREENMOVIE
        {
        }

        public enum TEXT_UI_POPUPFULLSCREENTEXTURE
        {
        }

        public enum TEXT_UI_POPUPSETWORLD
        {
        }

        public enum TEXT_UI_POPUPSHARECONTENTS
        {
        }

        public enum TEXT_UI_POSEICON
        {
        }

        public enum TEXT_UI_POSEWINDOW
        {
        }

        public enum TEXT_UI_PROFILEEDITREGISTRATION
        {
        }

        public enum TEXT_UI_PROFILEUSER
        {
        }

        public enum TEXT_UI_PROFILE_IMAGE
        {
        }

        public enum TEXT_UI_ROOMUSERLIST
        {
        }

        public enum TEXT_UI_RTLOGNODE
        {
        }

        public enum TEXT_UI_SHARERESTARTINFO
        {
        }

        public enum TEXT_UI_SHARESTOPINFO
        {
        }

        public enum TEXT_UI_TITLE2D
        {
        }

        public enum TEXT_UI_TITLE3D
        {
        }

        public enum TEXT_UI_TUTRIALPOPUP
        {
        }

        public enum TEXT_UI_USERPOLICYPOPUP
        {
        }

        public enum TEXT_UI_USERPOLICYPOPUP_PIKE
        {
        }

        public enum TEXT_UI_VRC_AVATAR_CREATE_MENU
        {
        }

        public enum TEXT_UI_VRC_AVATAR_CREATING
        {
        }

        public enum TEXT_UI_VRC_INFORMATION
        {
        }

        public enum TEXT_UI_WAITINGFORAVATARLOADINGPOPUP
        {
        }
    }

    /// <summary>
    /// 音声文字変換エリアの UI テキストのラベル一覧(LocalizeTextLabel の一覧と同じ扱い)
    /// </summary>
    public enum TEXT_UI_SPEECHTOTEXTAREA
    {
    }
}
