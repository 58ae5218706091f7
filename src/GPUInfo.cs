/*
 * Holds the GPUs the tool lists and their displays, in a form views can bind to. Each GPUInfo owns
 * an observable list of GPUDisplayInfo entries, and each display can carry a GPUDisplayPos with
 * its GPU and display indices. GridDisplayAssign sets IsUnused to false on the display a grid cell
 * takes and back to true when the cell releases it.
 */
namespace ConfigureMosaicVM
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;


    /// <summary>
    /// A GPU as the tool lists it, with its displays.
    /// </summary>
    public class GPUInfo
    {
        public uint GPUID { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Get-only, so the collection instance never changes; displays are added to or removed
        /// from it, and bound views see those changes.
        /// </summary>
        public ObservableCollection<GPUDisplayInfo> ChildList { get; } = new ObservableCollection<GPUDisplayInfo>();
    }


    /// <summary>
    /// Position of a display in the tool's list: GPU and display, both counted from 0.
    /// </summary>
    public class GPUDisplayPos
    {
        public int _iGPU;
        public int _iDisplay;
        public bool _bFlag;

        public GPUDisplayPos(int iGPU, int iDisplay, bool bFlag)
        {
            _iGPU = iGPU;
            _iDisplay = iDisplay;
            _bFlag = bFlag;
        }
    }


    public class GPUDisplayInfo : INotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// Starts true, so a new display counts as free until a grid cell claims it.
        /// </summary>
        private bool _IsUnused = true;
        #endregion

        #region Data

        public string Name { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string ShortNameOrg { get; set; } = string.Empty;
        public string StrType { get; set; } = string.Empty;
        public uint DisplayID { get; set; }
        public uint OutputID { get; set; }
        public GPUDisplayPos DisplayPos { get; set; }

        /// <summary>
        /// false while a grid cell uses the display
        /// </summary>
        public bool IsUnused
        {
            get { return _IsUnused; }
            // Setting the same value again raises no PropertyChanged, so views refresh only on a
            // real change.
            set {   if (_IsUnused != value)
                    {
                        _IsUnused = value;
                        OnPropertyChanged("IsUnused");
                    }
                }
        }
        #endregion

        #region Interface implementations
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null and nothing is raised.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
