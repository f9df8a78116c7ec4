/*
 * Backs a view that shows either a list of files or a list of strings under a title and subtitle.
 * Assigning FileInfoItems switches FileInfoMode on and assigning StringItems switches it off, so
 * the view can show one list at a time through FileInfoMode and NotFileInfoMode. Each setter
 * raises a change notice only when the value differs.
 */
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelDisplayInfo : ViewModelBase
    {
        private INavigation navigation;
        public Data.DataLayer dataSource;
        private string titleText;
        private string subTitleText;
        private bool fileInfoMode;
        private List<FileInfo> fileInfoItems;
        private FileInfo fileInfoItem;
        private List<string> stringItems;
        private string stringItem;
        /// <summary>
        /// A public field, not a property, so changing it raises no notice to a bound view.
        /// </summary>
        public int StringItemFontSize = 12;
        public ViewModelDisplayInfo(INavigation navigation, Data.DataLayer dLayer)
        {
            this.navigation = navigation;
            dataSource = dLayer;
        }

        #region Properties
        public string TitleText { 
            get => titleText;
            set { 
                // Strings compare by value, so reassigning equal text raises no notice.
                if (value != titleText) {
                    titleText = value;
                    OnPropertyChanged();
                }
            } 
        }
        public string SubTitleText { 
            get => subTitleText; 
            set {
                if (value != subTitleText) {
                    subTitleText = value;
                    OnPropertyChanged();
                }
            } 
        }
        public bool FileInfoMode { 
            get => fileInfoMode; 
            set {
                if (fileInfoMode != value) {
                    fileInfoMode = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(NotFileInfoMode));
                }
            } 
        }
        /// <summary>
        /// Raises no change notice of its own; the FileInfoMode setter raises one for it whenever
        /// FileInfoMode changes.
        /// </summary>
        public bool NotFileInfoMode { get => !FileInfoMode; }
        public List<FileInfo> FileInfoItems { 
            get => fileInfoItems; 
            set {
                if (value != fileInfoItems) {
                    fileInfoItems = value;
                    // The mode is switched before this property's own notice, so a bound view sees
                    // the mode change first; assigning the same list instance again changes
                    // neither.
                    FileInfoMode = true;
                    OnPropertyChanged();
                }
            } 
        }
        public FileInfo FileInfoItem { 
            get => fileInfoItem; 
            set {
                if (value != fileInfoItem) {
                    fileInfoItem = value;
                    OnPropertyChanged();
                }
            } 
        }
        public List<string> StringItems { 
            get => stringItems; 
            set {
                if (value != stringItems) {
                    stringItems = value;
                    // Clearing the mode here means the latest list assigned, files or strings,
                    // decides what is shown, even if the new list is null.
                    FileInfoMode = false;
                    OnPropertyChanged();
                }
            } 
        }
        public string StringItem { 
            get => stringItem; 
            set {
                if (value != stringItem) {
                    stringItem = value;
                    OnPropertyChanged();
                }
            } 
        }

        #endregion
    }
}
