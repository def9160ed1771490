// Stand-in for the SFB file dialogs (StandaloneFileBrowser, ExtensionFilter). There is no window to show a
// dialog in, so each panel answers at once as a dialog the user closed without choosing: an empty path list
// or an empty path, the answer the callers treat as cancelled; an open panel answers the file the user picks
// (StandInChoice, the Player's --choose) when one is set.
using System;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>The file the user picks in the next open panel (then null again); null: the panel is closed without a choice.</summary>
        public static string StandInChoice;

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            OpenFilePanelAsync(title, directory, ToFilters(extension), multiselect, cb);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string chosen = StandInChoice;
            StandInChoice = null;
            cb(chosen == null ? new string[0] : new[] { chosen });
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            SaveFilePanelAsync(title, directory, defaultName, ToFilters(extension), cb);
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb(string.Empty);
        }

        private static ExtensionFilter[] ToFilters(string extension)
        {
            return string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter(string.Empty, extension) };
        }
    }
}
