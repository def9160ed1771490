// Stand-in for the SFB file dialogs (StandaloneFileBrowser, ExtensionFilter). There is no window to show a
// dialog in, so each panel answers at once: an open panel with the file the user has chosen for it (StandInChoices,
// the Player's --choose), else, as every save panel, as a dialog the user closed without choosing: an empty path
// list or an empty path, the answer the callers treat as cancelled.
using System;
using System.Collections.Generic;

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
        /// <summary>Stand-in only: the files the user picks in the next open panels, one each, in order.</summary>
        public static readonly Queue<string> StandInChoices = new Queue<string>();

        public static void OpenFilePanelAsync(string title, string directory, string extension, bool multiselect, Action<string[]> cb)
        {
            OpenFilePanelAsync(title, directory, ToFilters(extension), multiselect, cb);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb(StandInChoices.Count > 0 ? new[] { StandInChoices.Dequeue() } : new string[0]);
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
