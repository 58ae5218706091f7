namespace ConfigureMosaicVM
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;


    /// <summary>
    /// One cell of a grid: its place in the window and the GPU display it uses, an index into
    /// ViewModel.GPUDisplayInfoList where 0 is "Not selected".
    /// </summary>
    public class GridDisplayAssign : INotifyPropertyChanged
    {
        #region Attributes

        private readonly GridConfig _Owner;
        private double _GUIPosX = 0;
        private double _GUIPosY = 0;
        private double _GUIWidth = 0;
        private double _GUIHeight = 0;
        private int _GPUDisplayIdx = 0;
        private int _GPUDisplayIdxPrefered = 0;
        #endregion

        #region Construction & Destruction

        public GridDisplayAssign(GridConfig owner, double posX, double posY, double width, double height, int iDisplay)
        {
            _Owner = owner;
            _GUIPosX = posX;
            _GUIPosY = posY;
            _GUIWidth = width;
            _GUIHeight = height;
            _GPUDisplayIdxPrefered = iDisplay;
        }

        #endregion

        #region Data

        public double GUIPosX
        {
            get { return _GUIPosX; }
            set {   if (_GUIPosX != value)
                    {
                        _GUIPosX = value;
                        OnPropertyChanged("GUIPosX");
                    }
                }
        }

        public double GUIPosY
        {
            get { return _GUIPosY; }
            set {   if (_GUIPosY != value)
                    {
                        _GUIPosY = value;
                        OnPropertyChanged("GUIPosY");
                    }
                }
        }

        public double GUIWidth
        {
            get { return _GUIWidth; }
        }

        public double GUIHeight
        {
            get { return _GUIHeight; }
        }

        /// <summary>
        /// The display it held is freed and the new one taken, then the grid counts its assigned
        /// cells.
        /// </summary>
        public int GPUDisplayIdx
        {
            get { return _GPUDisplayIdx; }
            set {   if (_GPUDisplayIdx != value)
                    {
                        int iOld = _GPUDisplayIdx;
                        _GPUDisplayIdx = value;
                        MarkDisplay(iOld, true);
                        MarkDisplay(value, false);
                        OnPropertyChanged("GPUDisplayIdx");
                        _Owner.ChangeDisplayAssignQ(iOld > 0, value > 0);
                    }
                }
        }

        /// <summary>
        /// The stored choice, taken by SetPreferedDisplayIdx.
        /// </summary>
        public int GPUDisplayIdxPrefered
        {
            get { return _GPUDisplayIdxPrefered; }
            set {   if (_GPUDisplayIdxPrefered != value)
                    {
                        _GPUDisplayIdxPrefered = value;
                        OnPropertyChanged("GPUDisplayIdxPrefered");
                    }
                }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Takes the preferred display when it is listed and unused (or already held), else 0.
        /// </summary>
        public void SetPreferedDisplayIdx()
        {
            ObservableCollection<GPUDisplayInfo> lDpyInfo = _Owner.ViewModel.GPUDisplayInfoList;
            int idx = _GPUDisplayIdxPrefered;
            if (idx <= 0 || idx >= (lDpyInfo?.Count ?? 0) || (idx != _GPUDisplayIdx && !lDpyInfo[idx].IsUnused))
                idx = 0;
            GPUDisplayIdx = idx;
        }

        /// <summary>
        /// Only indices inside the display list are marked, as GridConfig's finalizer comes here
        /// too.
        /// </summary>
        private void MarkDisplay(int idx, bool bUnused)
        {
            ObservableCollection<GPUDisplayInfo> lDpyInfo = _Owner.ViewModel.GPUDisplayInfoList;
            if (idx > 0 && idx < (lDpyInfo?.Count ?? 0))
                lDpyInfo[idx].IsUnused = bUnused;
        }

        #endregion

        #region Interface implementations
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
