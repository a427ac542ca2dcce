// Stand-in for Microsoft.WindowsAPICodePack (not served): the open-file/folder dialog the client
// calls, handed on to the framework's Windows Forms dialogs.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = extensionList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim().TrimStart('*', '.')).ToArray();
        }

        public string DisplayName { get; }
        public string[] Extensions { get; }

        /// <summary>Windows Forms filter form, e.g. "Game|*.exe".</summary>
        internal string ToFormsFilter()
        {
            return DisplayName + "|" + string.Join(";", Extensions.Select(e => "*." + e));
        }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        public string FileName { get; private set; }

        /// <summary>
        /// AddToMostRecentlyUsedList, AllowNonFileSystemItems, EnsureReadOnly and ShowPlacesList
        /// are stored but never read here, unlike the library, whose dialog takes them as options.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            string start = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = start ?? "" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }
            using (var dialog = new OpenFileDialog
            {
                Title = Title,
                InitialDirectory = start ?? "",
                CheckFileExists = EnsureFileExists,
                CheckPathExists = EnsurePathExists,
                ValidateNames = EnsureValidNames,
                Multiselect = Multiselect,
                AddExtension = false,
                Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter()))
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
