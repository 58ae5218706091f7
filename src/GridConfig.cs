/*
 * Models one display grid (a row-by-column block of identical displays) as a bindable item of a
 * mosaic configuration. Property setters raise change notifications, recompute the desktop size
 * and re-run the readiness check. Init normalises the row and column counts, rebuilds or
 * repositions the per-cell assignment list, and then calls CheckIsReady. CheckIsReady depends on
 * the owning ViewModel: in display-selection mode it counts manually chosen cells, and otherwise
 * it asks how many GPU displays remain. The grid can be written to and read back from XML,
 * exchanged with a PD_SimpleDesktopDisplayDef for its desktop position, and rendered as a
 * command-line argument string.
 */
namespace ConfigureMosaicVM
{
    using System;
    using System.Globalization;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    using System.Xml;
    using DelegateCommand_OneParam = ConfigureMosaicHlp.DelegateCommand_OneParam<ConfigureMosaicHlp.GridSizeComboBoxElement>;


    public class GridConfig : INotifyPropertyChanged
    {
        #region Attributes

        /// <summary>
        /// Set by every constructor and never changed afterwards; Set compares it with the incoming
        /// definition's ID to decide whether that definition belongs to this grid.
        /// </summary>
        private readonly int _ID = -1;
        private ViewModel _ViewModel;

        private bool _IsMosaic = false;
        private bool _IsReady = false;
        private ObservableCollection<GridDisplayAssign> _lDisplayAssign = new ObservableCollection<GridDisplayAssign>();

        /// <summary>
        /// Count of cells currently chosen in display-selection mode. ChangeDisplayAssignQ keeps it
        /// within 0..list count, UnassignAll resets it, and CheckIsReady compares it with
        /// _DisplayQ.
        /// </summary>
        int _qDisplayAssign = 0;

        private string _Name = string.Empty;
        private int _DisplayW = 1920;
        private int _DisplayH = 1080;
        private double _DisplayF = 60;
        /// <summary>
        /// Number of displays in the grid. Init sets it to rows * cols, and CheckIsReady requires
        /// it to equal both that product and the assignment list's count.
        /// </summary>
        private int _DisplayQ = 0;
        private int _qRows = 0;
        private int _qCols = 0;
        /// <summary>
        /// GUI layout size of the grid: 192 units per column and 108 per row, as set by Init.
        /// </summary>
        private double _GridTotalW = 0;
        private double _GridTotalH = 0;
        /// <summary>
        /// Rotation in degrees; 90 and 270 make CalcDesktopSz swap display width and height.
        /// </summary>
        private int _DisplayR = 0;
        /// <summary>
        /// Overlap in pixels, subtracted once for each inner boundary between rows or columns in
        /// CalcDesktopSz.
        /// </summary>
        private int _OverlapRow = 0;
        private int _OverlapCol = 0;

        /// <summary>
        /// Desktop area of the grid. X and Y come from Set or XML; CalcDesktopSz computes Width and
        /// Height.
        /// </summary>
        System.Drawing.Rectangle _rDesktop = new System.Drawing.Rectangle(0, 0, 0, 0);
        private bool _IsPrimaryDesktopDisplay = false;
        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Leaves the grid with 0 rows, 0 columns and an empty assignment list until Init or
        /// SerializeFromXml runs.
        /// </summary>
        public GridConfig(int id, ViewModel viewModel)
        {
            _ID = id;
            _Cmd_ChangedGridSize = new DelegateCommand_OneParam(OnCmd_ChangeGridSize, null);
            _ViewModel = viewModel;
        }
        /// <summary>
        /// _ViewModel must be assigned before Init, because Init reaches CalcDesktopSz and
        /// CheckIsReady, which dereference it. The requested 1x2 is kept for a mosaic, while Init
        /// forces 1x1 for a single display.
        /// </summary>
        public GridConfig(int id, ViewModel viewModel, bool isMosaic)
        {
            _ID = id;
            _Cmd_ChangedGridSize = new DelegateCommand_OneParam(OnCmd_ChangeGridSize, null);
            _ViewModel = viewModel;
            Init(1, 2, isMosaic, true);
        }

        /// <summary>
        /// Resets every cell's GPUDisplayIdx to 0 and clears the selection counter when the object
        /// is finalised.
        /// </summary>
        ~GridConfig()
        {
            UnassignAll();
        }

        #endregion

        #region Data

        // readonly

        readonly DelegateCommand_OneParam _Cmd_ChangedGridSize;

        // Attribute Accessor

        public ViewModel ViewModel
        {
            get { return _ViewModel; }
        }

        public int ID
        {
            get { return _ID; }
        }

        public bool IsMosaic
        {
            get { return _IsMosaic; }
            set {   if (_IsMosaic != value) 
                    {
                        _IsMosaic = value;
                        OnPropertyChanged("IsMosaic");
                    }
                }
        }

        public bool IsReady
        {
            get { return _IsReady; }
            // Only an actual change notifies the ViewModel, so that it can re-evaluate readiness
            // across its whole grid list.
            set {   if (_IsReady != value) 
                    {
                        _IsReady = value;
                        OnPropertyChanged("IsReady");
                        _ViewModel.CheckIsGridConfigListReady();
                    }
                }
        }

        #region Command Accessors

        public DelegateCommand_OneParam Cmd_ChangedGridSize {   get { return _Cmd_ChangedGridSize; } }

        #endregion


        public ObservableCollection<GridDisplayAssign> DisplayAssignList
        {
            get { return _lDisplayAssign; }
            // Raises a notification on every assignment, without an equality check; Init replaces
            // the list through this setter.
            set {
                    _lDisplayAssign = value;
                    OnPropertyChanged("DisplayAssignList");
                }
        }


        public int DisplayQ
        {
            get { return _DisplayQ; }
            // A new count is applied by rebuilding the grid as a single row. For example, a mosaic
            // set to 4 becomes 1x4. A mosaic set to 1 becomes 1x2, because Init bumps 1x1, so
            // _DisplayQ ends up as 2. A single display always ends up as 1x1.
            set {   if (_DisplayQ != value)
                    {
                        _DisplayQ = value;
                        Init(1, _DisplayQ, _IsMosaic, true);
                        OnPropertyChanged("DisplayQ");
                    }
                }
        }

        public string Name
        {
            get { return _Name; }
            // BaseDesc shows the name whenever it is non-empty, so it is refreshed here as well.
            set { if (_Name != value) 
                    {
                        _Name = value;
                        OnPropertyChanged("Name");
                        OnPropertyChanged("BaseDesc");
                    }
                }
        }

        public int DisplayW
        {
            get { return _DisplayW; }
            // A width change alters the desktop size, which also marks the ViewModel's desktop
            // config invalid. Readiness is then rechecked, including the other grids.
            set {   if (_DisplayW != value)
                    {
                        _DisplayW = value;
                        CalcDesktopSz(true);
                        OnPropertyChanged("DisplayW");
                        OnPropertyChanged("DisplayResDesc");
                        CheckIsReady(true);
                    }
                }
        }

        public int DisplayH
        {
            get { return _DisplayH; }
            set {   if (_DisplayH != value)
                    {
                        _DisplayH = value;
                        CalcDesktopSz(true);
                        OnPropertyChanged("DisplayH");
                        OnPropertyChanged("DisplayResDesc");
                        CheckIsReady(true);
                    }
                }
        }

        public double DisplayF
        {
            get { return _DisplayF; }
            // The refresh rate does not affect the desktop size, so only notifications and the
            // readiness check run here.
            set {   if (_DisplayF != value) 
                    {
                        _DisplayF = value;
                        OnPropertyChanged("DisplayF");
                        OnPropertyChanged("DisplayResDesc");
                        CheckIsReady(true);
                    }
                }
        }

        /// <summary>
        /// rotation of displays: 0, 90, 180, 270
        /// </summary>
        public int DisplayR
        {
            get { return _DisplayR; }
            set {   if (_DisplayR != value) 
                    {
                        _DisplayR = value;
                        CalcDesktopSz(true);
                        OnPropertyChanged("DisplayR");
                        OnPropertyChanged("DisplayRotationDesc");
                        CheckIsReady(true);
                    }
                }
        }

        public int OverlapRow
        {
            get { return _OverlapRow; }
            // Overlaps change only the desktop size; unlike the display-mode setters, they do not
            // rerun CheckIsReady.
            set {   if (_OverlapRow != value)
                    {
                        _OverlapRow = value;
                        CalcDesktopSz(true);
                        OnPropertyChanged("OverlapRow");
                    }
                }
        }

        public int OverlapCol
        {
            get { return _OverlapCol; }
            set {   if (_OverlapCol != value)
                    {
                        _OverlapCol = value;
                        CalcDesktopSz(true);
                        OnPropertyChanged("OverlapCol");
                    }
                }
        }

        /// <summary>
        /// Read-only; rows and columns change only through Init.
        /// </summary>
        public int GridRows
        {
            get { return _qRows; }
        }

        public int GridCols
        {
            get { return _qCols; }
        }

        public System.Drawing.Rectangle DesktopRect
        {
            get { return _rDesktop; }
            // Rectangle is a struct, so each component is written into the field in place.
            // Notifications go out per changed component under the DesktopX/Y/W/H names.
            set {   if (_rDesktop.X != value.X) 
                    {
                        _rDesktop.X = value.X;
                        OnPropertyChanged("DesktopX");
                    }

                    if (_rDesktop.Y != value.Y) 
                    {
                        _rDesktop.Y = value.Y;
                        OnPropertyChanged("DesktopY");
                    }

                    if (_rDesktop.Width != value.Width) 
                    {
                        _rDesktop.Width = value.Width;
                        OnPropertyChanged("DesktopW");
                    }

                    if (_rDesktop.Height != value.Height) 
                    {
                        _rDesktop.Height = value.Height;
                        OnPropertyChanged("DesktopH");
                    }
                }
        }

        public int DesktopX
        {
            get { return _rDesktop.X; }
            set {   if (_rDesktop.X != value) 
                    {
                        _rDesktop.X = value;
                        OnPropertyChanged("DesktopX");
                    }
                }
        }

        public int DesktopY
        {
            get { return _rDesktop.Y; }
            set {   if (_rDesktop.Y != value) 
                    {
                        _rDesktop.Y = value;
                        OnPropertyChanged("DesktopY");
                    }
                }
        }

        public int DesktopW
        {
            get { return _rDesktop.Width; }
            set {   if (_rDesktop.Width != value) 
                    {
                        _rDesktop.Width = value;
                        OnPropertyChanged("DesktopW");
                    }
                }
        }

        public int DesktopH
        {
            get { return _rDesktop.Height; }
            set {   if (_rDesktop.Height != value) 
                    {
                        _rDesktop.Height = value;
                        OnPropertyChanged("DesktopH");
                    }
                }
        }

        public bool IsPrimaryDesktopDisplay
        {
            get { return _IsPrimaryDesktopDisplay; }
            set {   if (_IsPrimaryDesktopDisplay != value) 
                    {
                        _IsPrimaryDesktopDisplay = value;
                        OnPropertyChanged("IsPrimaryDesktopDisplay");
                    }
                }
        }

        #endregion

        #region Functions

        #region Base Func
        // string for view

        public string IDDesc
        {
            get { return string.Format("Grid {0}", _ID); }
        }

        /// <summary>
        /// Priority: the custom name, then "Single Display" for non-mosaic grids, otherwise a size
        /// label such as "2x3 Mosaic".
        /// </summary>
        public string BaseDesc
        {
            get 
            {
                if (!string.IsNullOrEmpty(_Name))
                    return _Name;
                if (!_IsMosaic)
                    return "Single Display";
                return string.Format("{0}x{1} Mosaic", _qRows, _qCols);
            }
        }

        public string DisplayResDesc
        {
            // Invariant culture keeps a decimal point in rates such as 59.94, whatever the UI
            // locale.
            get { return string.Format("{0} x {1}, {2} Hz", _DisplayW, _DisplayH, _DisplayF.ToString(CultureInfo.InvariantCulture)); }
        }

        public string DisplayRotationDesc
        {
            get
            {
                // Only the exact values 0, 90, 180 and 270 are recognised.
                if (_DisplayR == 0)
                    return "Rotation: Landscape";
                if (_DisplayR == 90)
                    return "Rotation: Portrait";
                if (_DisplayR == 180)
                    return "Rotation: Landscape flipped";
                if (_DisplayR == 270)
                    return "Rotation: Portrait flipped";
                return "Rotation: unknown";
            }
        }

        public string GridDesc
        {
            // Built from the three descriptions joined by two spaces; this class raises no
            // notification for GridDesc itself.
            get { return this.BaseDesc + "  " + this.DisplayResDesc + "  " + this.DisplayRotationDesc; }
        }

        public double GridTotalW
        {
            get { return _GridTotalW; }
            set {   if (_GridTotalW != value)
                    {
                        _GridTotalW = value;
                        OnPropertyChanged("GridTotalW");
                    }
                }
        }

        public double GridTotalH
        {
            get { return _GridTotalH; }
            set {   if (_GridTotalH != value)
                    {
                        _GridTotalH = value;
                        OnPropertyChanged("GridTotalH");
                    }
                }
        }

        #endregion

        #region Command Handling

        /// <summary>
        /// Takes the row and column counts from the combo-box element and keeps the current mosaic
        /// flag.
        /// </summary>
        protected void OnCmd_ChangeGridSize(ConfigureMosaicHlp.GridSizeComboBoxElement src)
        {
           Init(src._qRow, src._qCol, _IsMosaic, true);
        }

        #endregion

        /// <summary>
        /// When the cell count changes, the old cells are unassigned and a new list is built row by
        /// row at 192 x 108 steps. For example, 2x3 gives cells at (0,0), (192,0), (384,0), (0,108)
        /// and so on. When the count stays the same (such as 2x3 to 3x2), the existing cells keep
        /// their assignments and are only repositioned in row-major order.
        /// </summary>
        protected void InitAssignList(int qRows, int qCols)
        {
            int qItems = (_lDisplayAssign?.Count ?? 0);
            int qNewItems = qRows * qCols;
            if (qNewItems != qItems) {
                ObservableCollection<GridDisplayAssign> lDisplayAssign = new ObservableCollection<GridDisplayAssign>();

                // Resets the old cells' GPUDisplayIdx to 0 before they are dropped with the old
                // list.
                if (qItems > 0)
                    UnassignAll();

                double posX, posY = 0;
                for (int idxR = 0; idxR < qRows; idxR++) {
                    posX = 0;
                    for (int idxC = 0; idxC < qCols; idxC++) {
                        lDisplayAssign.Add(new GridDisplayAssign(this, posX, posY, 192, 108, 0));
                        posX += 192;
                    }
                    posY += 108;
                }
                this.DisplayAssignList = lDisplayAssign;
                return;
            }

            int idFrom = 0;
            double posX2, posY2 = 0;
            for (int idxR = 0; idxR < qRows; idxR++) {
                posX2 = 0;
                for (int idxC = 0; idxC < qCols; idxC++) {
                    GridDisplayAssign gridDisplayAssign = _lDisplayAssign[idFrom];
                    gridDisplayAssign.GUIPosX = posX2;
                    gridDisplayAssign.GUIPosY = posY2;
                    posX2 += 192;
                    idFrom++;
                }
                posY2 += 108;
            }
        }


        /// <summary>
        /// Copies the ID, the desktop rectangle and the primary flag (as 1 or 0) into the caller's
        /// struct.
        /// </summary>
        public void Get(ref PD_SimpleDesktopDisplayDef dst)
        {
            dst._ID = _ID;
            dst._PosX = _rDesktop.X;
            dst._PosY = _rDesktop.Y;
            dst._Width = _rDesktop.Width;
            dst._Height = _rDesktop.Height;
            dst._bPrimary = (_IsPrimaryDesktopDisplay ? 1 : 0);
        }

        /// <summary>
        /// Returns false and changes nothing if the ID differs. Position and primary flag are
        /// always applied; width and height only when bPosOnly is false. Any positive _bPrimary
        /// counts as primary.
        /// </summary>
        public bool Set(ref PD_SimpleDesktopDisplayDef src, bool bPosOnly = true)
        {
            if (src._ID != _ID)
                return false;

            this.DesktopX = src._PosX;
            this.DesktopY = src._PosY;
            this.IsPrimaryDesktopDisplay = (src._bPrimary > 0);

            if (bPosOnly)
                return true;

            this.DesktopW = src._Width;
            this.DesktopH = src._Height;
            return true;
        }


        #region Results & Process Handling

        /// <summary>
        /// The base conditions require positive sizes and rate, non-negative rotation, and
        /// _DisplayQ equal to rows*cols and to the list count. For example, 2x2 needs _DisplayQ 4
        /// and 4 cells.
        /// </summary>
        public void CheckIsReady(bool bCheckOther = true)
        {
            bool bIsReady = (_qRows > 0) && (_qCols > 0) && (_DisplayW > 0) && (_DisplayH > 0) && (_DisplayF > 0) && (_DisplayR >= 0)
                            && (_DisplayQ == _qRows * _qCols) 
                            && (_DisplayQ == (_lDisplayAssign?.Count ?? 0));

            // If is display selection mode       
            if (_ViewModel.IsDisplaySelMode)
                this.IsReady = bIsReady && _DisplayQ == _qDisplayAssign;

            // Is automatic mode
            else {
                // In automatic mode the grid is ready if its displays fit in what the ViewModel
                // reports as remaining; 4 displays with 3 remaining is not ready. The remaining
                // count and bCheckOther are then passed to SetGPUDisplaysFor.
                int qDisplaysRemaining =  _ViewModel.RemainingGPUDisplaysFor(this);
                this.IsReady = bIsReady && _DisplayQ <= qDisplaysRemaining;
                _ViewModel.SetGPUDisplaysFor(this, qDisplaysRemaining, bCheckOther);
            }
        }


        /// <summary>
        /// Remove all DisplayAssigns
        /// </summary>
        public void UnassignAll()
        {
            // Only the current GPUDisplayIdx of each cell is cleared; the preferred index is left
            // as it is.
            int qItems = (_lDisplayAssign?.Count ?? 0);
            for (int i = 0; i < qItems; i++) {
                _lDisplayAssign[i].GPUDisplayIdx = 0;
            }
            _qDisplayAssign = 0;
        }


        /// <summary>
        /// Remove all DisplayAssigns
        /// </summary>
        public void Destroy()
        {
            // If is display selection mode       
            if (_ViewModel.IsDisplaySelMode)
                UnassignAll();
            else {
                // The two SetGPUDisplaysFor calls straddle the zeroing of _DisplayQ: first without
                // checking others, then with it. _DisplayQ is written directly, so no DisplayQ
                // notification or Init runs.
                int qDisplaysRemaining =  _ViewModel.RemainingGPUDisplaysFor(this);
                IsReady = false;
                _ViewModel.SetGPUDisplaysFor(this, qDisplaysRemaining, false);
                _DisplayQ = 0;
                _ViewModel.SetGPUDisplaysFor(this, qDisplaysRemaining, true);
            }
        }

        /// <summary>
        /// Init with new params
        /// </summary>
        /// <param name="qRows"></param>
        /// <param name="qCols"></param>
        /// <param name="isMosaic"></param>
        /// <returns>true when initializing was successful, else false</returns>
        public bool Init(int qRows, int qCols, bool isMosaic, bool bWithDesktopSz = true )
        {
            // A mosaic needs at least one row and one column and may not be 1x1. For example,
            // (0,0) becomes (1,1), then (1,2). Non-mosaic input is forced to 1x1 whatever was
            // requested.
            if (isMosaic)
            {
                if (qRows <= 0)
                    qRows = 1;
                if (qCols <= 0)
                    qCols = 1;
                if (qRows == 1 && qCols == 1)
                    ++qCols;
            }
            else
            {
                qRows = qCols = 1;
            }

            // Kept so that the DisplayQ notification is raised only if the count really changes.
            int nOriginalQDisplays = _DisplayQ;
            
            // Set in any case
            InitAssignList(qRows, qCols);
            // The list is rebuilt before the counts are stored, so that CheckIsReady at the end
            // sees rows, columns, _DisplayQ and the list count in agreement.
            _qRows = qRows;
            _qCols = qCols;
            _DisplayQ = qRows * qCols;
            IsMosaic = isMosaic;
            GridTotalW = 192.0 * qCols;
            GridTotalH = 108.0 * qRows;

            // SerializeFromXml passes false and computes the size itself, after restoring the
            // display mode and overlaps.
            if (bWithDesktopSz)
                CalcDesktopSz(true);

            OnPropertyChanged("BaseDesc");
            OnPropertyChanged("DisplayResDesc");
            OnPropertyChanged("DisplayRotationDesc");
            if (_DisplayQ != nOriginalQDisplays)
                OnPropertyChanged("DisplayQ");

            // Runs last because it reads every value set above. Init has no failure path and
            // returns true.
            CheckIsReady(true);
            return true;
        }


        /// <summary>
        /// Landscape example: 2 columns of 1920 px with a 100 px column overlap give 1920*2 - 1*100
        /// = 3740. In portrait, each display contributes its height across the width, so 2 columns
        /// of 1080-high displays with no overlap give 2160.
        /// </summary>
        public void CalcDesktopSz(bool bInvalidate = true)
        {
            if (_DisplayR == 90 || _DisplayR == 270) {      // portrait
                DesktopW = _DisplayH * _qCols - (_qCols - 1) * _OverlapCol;
                DesktopH = _DisplayW * _qRows - (_qRows - 1) * _OverlapRow;
            }
            else {                                          // landscape
                DesktopW = _DisplayW * _qCols - (_qCols - 1) * _OverlapCol;
                DesktopH = _DisplayH * _qRows - (_qRows - 1) * _OverlapRow;
            }

            // Marks the ViewModel's desktop layout as needing revalidation; XML loading passes
            // false to avoid this.
            if (bInvalidate) 
                _ViewModel.IsValidDesktopConfig = false;
        }


        // Counted select for mosaic config using combi
        public void ChangeDisplayAssignQ(bool bUnuse, bool bUse)
        {
            // Decrement and increment are each clamped to the range 0..list count. When both flags
            // are true, one cell is swapped for another, the count is unchanged and no recheck
            // runs. For example, counter 3 with (true, false) becomes 2 and triggers CheckIsReady.
            if (bUnuse)
                if (_qDisplayAssign > 0)
                    _qDisplayAssign--;
            if (bUse)
                if (_qDisplayAssign < _lDisplayAssign.Count)
                    _qDisplayAssign++;
            if (bUnuse != bUse) 
                CheckIsReady(true);
        }


        /// <summary>
        /// Each cell applies its own preferred display index, and readiness is then rechecked. An
        /// empty list returns without a recheck.
        /// </summary>
        public void SetPreferedDisplayAssigns()
        {
            int qItems = (_lDisplayAssign?.Count ?? 0);
            if (qItems == 0)
                return;

            for (int i = 0; i < qItems; i++)
                _lDisplayAssign[i].SetPreferedDisplayIdx();
            CheckIsReady(true);
        }


        /// <summary>
        /// Get output display list as string to be used as parameter for process.
        /// </summary>
        /// <param name="dst"></param>
        /// <returns>true: Is valid.     false: error during operation</returns>
        public bool GetCmdLnStr(out string dst, bool bWithDisplaySel, bool bWithPos)
        {
            // Produces output only when ready. For example, a 2x2 mosaic of 1920x1080 at 60 Hz
            // with no rotation gives "rows=2 cols=2 res=1920,1080,60 rotate=0 overlap=0,0". Note
            // that overlap is written column first, then row.
            if (_IsReady) {
                // output as parameter for cmd-ln
                try {
                    dst = string.Format("rows={0} cols={1} res={2},{3},{4} rotate={5}", 
                                            _qRows, _qCols,
                                            _DisplayW, _DisplayH, _DisplayF.ToString(CultureInfo.InvariantCulture), _DisplayR);

                    // With Mosaic
                    if (this.IsMosaic) 
                        dst += string.Format(" overlap={0},{1}", _OverlapCol, _OverlapRow);

                    // With Assignment (automatic mode)
                    if (bWithPos)
                        dst += string.Format(" gridPos={0},{1}", _rDesktop.X, _rDesktop.Y);

                    // Appends one " out=gpu,display" per cell in list order, looked up in the
                    // ViewModel's GPU display list by each cell's GPUDisplayIdx. Any exception
                    // here ends in an empty string and false.
                    if (bWithDisplaySel) {
                        GPUDisplayPos dpos;
                        ObservableCollection<GPUDisplayInfo> lDpyInfo = _ViewModel.GPUDisplayInfoList;
                        foreach (GridDisplayAssign da in _lDisplayAssign) {
                            dpos = lDpyInfo[da.GPUDisplayIdx].DisplayPos;
                            dst += string.Format(" out={0},{1}", dpos._iGPU, dpos._iDisplay);
                        }
                    }
                    return true;
                }
                catch {
                }
            }
            dst = string.Empty;
            return false;
        }
        #endregion

        #region XML store and read

        /// <summary>
        /// Writes one GridConfig element with its attributes, then a DisplayAssigns element holding
        /// one DisplayAssign per cell. Desktop width and height are not stored, because loading
        /// recomputes them. Booleans are written as "True" or "False", which bool.TryParse reads
        /// back. Any exception yields false.
        /// </summary>
        public bool SerializeToXml(ref XmlWriter writer)
        {
            if (writer != null) {
                try {
                    bool bDispSelMode = _ViewModel.IsDisplaySelMode;

                    writer.WriteStartElement("GridConfig");
                    writer.WriteAttributeString("bMosaic", _IsMosaic.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("name", _Name);
                    writer.WriteAttributeString("qRows", _qRows.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("qCols", _qCols.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("dispW", _DisplayW.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("dispH", _DisplayH.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("dispF", _DisplayF.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("dispR", _DisplayR.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("overlapRow", _OverlapRow.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("overlapCol", _OverlapCol.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("desktopX", _rDesktop.X.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("desktopY", _rDesktop.Y.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("bPrimary", _IsPrimaryDesktopDisplay.ToString(CultureInfo.InvariantCulture));

                    writer.WriteStartElement("DisplayAssigns");
                    int qGridAssigns = _lDisplayAssign?.Count ?? 0;
                    if (qGridAssigns > 0) {
                        foreach (GridDisplayAssign gda in _lDisplayAssign) {
                            writer.WriteStartElement("DisplayAssign");

                            // Selection mode stores the current assignment; automatic mode stores
                            // the preferred one.
                            int iDisplay = (bDispSelMode ? gda.GPUDisplayIdx : gda.GPUDisplayIdxPrefered);
                            writer.WriteAttributeString("iDisplay", iDisplay.ToString(CultureInfo.InvariantCulture));

                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.Flush();
                    return true;
                }
                catch {
                }
            }
            return false;
        }

        /// <summary>
        /// Reading the required attributes (bMosaic, qRows, qCols, dispW, dispH, dispR, dispF)
        /// changes nothing on this object, and returns false if any of them is missing or fails to
        /// parse. Overlaps and desktop position default to 0, primary to false, and the name to
        /// empty.
        /// </summary>
        public bool SerializeFromXml(XmlNode head)
        {
            if (head != null) {
                try {
                    XmlAttributeCollection lAttributes = head.Attributes;
                    int qGPUDpyInfos = _ViewModel.GPUDisplayInfoList?.Count ?? 0;
                    if (lAttributes != null) {
                        string strName = lAttributes.GetNamedItem("name")?.InnerText ?? string.Empty;
                        int iRows;
                        int iCols;
                        int iResolW;
                        int iResolH;
                        int iResolR;
                        double fResolF;
                        int wOverlapRow;
                        int wOverlapCol;
                        int posDesktopX;
                        int posDesktopY;
                        bool bIsPrimary;
                        bool bIsMosaic;
                        if (!bool.TryParse(lAttributes.GetNamedItem("bMosaic")?.InnerText ?? string.Empty, out bIsMosaic))
                            return false;

                        if (!int.TryParse(lAttributes.GetNamedItem("qRows")?.InnerText ?? string.Empty, 
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out iRows))
                            return false;
                        if (!int.TryParse(lAttributes.GetNamedItem("qCols")?.InnerText ?? string.Empty, 
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out iCols))
                            return false;

                        if (!int.TryParse(lAttributes.GetNamedItem("dispW")?.InnerText ?? string.Empty,
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out iResolW))
                            return false;
                        if (!int.TryParse(lAttributes.GetNamedItem("dispH")?.InnerText ?? string.Empty,
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out iResolH))
                            return false;
                        if (!int.TryParse(lAttributes.GetNamedItem("dispR")?.InnerText ?? string.Empty, 
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out iResolR))
                            return false;
                        if (!double.TryParse(lAttributes.GetNamedItem("dispF")?.InnerText ?? string.Empty, 
                                            NumberStyles.Float, CultureInfo.InvariantCulture, out fResolF))
                            return false;

                        if (!int.TryParse(lAttributes.GetNamedItem("overlapRow")?.InnerText ?? string.Empty,
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out wOverlapRow))
                            wOverlapRow = 0;
                        if (!int.TryParse(lAttributes.GetNamedItem("overlapCol")?.InnerText ?? string.Empty,
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out wOverlapCol))
                            wOverlapCol = 0;

                        if (!int.TryParse(lAttributes.GetNamedItem("desktopX")?.InnerText ?? string.Empty,
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out posDesktopX))
                            posDesktopX = 0;
                        if (!int.TryParse(lAttributes.GetNamedItem("desktopY")?.InnerText ?? string.Empty, 
                                            NumberStyles.Integer, CultureInfo.InvariantCulture, out posDesktopY))
                            posDesktopY = 0;

                        if (!bool.TryParse(lAttributes.GetNamedItem("bPrimary")?.InnerText ?? string.Empty, out bIsPrimary))
                            bIsPrimary = false;

                        // Rebuilds the grid without computing the desktop size yet. The readiness
                        // computed inside Init still uses the previous display values, which is
                        // why IsReady is cleared right after.
                        if (!Init(iRows, iCols, bIsMosaic, false))
                            return false;
                        IsReady = false;

                        // XML assignments are matched to cells by position, so surplus XML entries
                        // are ignored. An index that is unparsable or out of range becomes 0; for
                        // example, with 3 GPU displays, iDisplay=5 becomes 0.
                        XmlNodeList lGridDispAss = head.SelectNodes("DisplayAssigns/DisplayAssign");
                        int qAssignsXml = (lGridDispAss?.Count ?? 0);
                        int qAssignsList = _lDisplayAssign?.Count ?? 0;
                        int qAssign = Math.Min(qAssignsXml, qAssignsList);

                        int idxAssign;
                        int iDisplay;
                        for (idxAssign = 0; idxAssign < qAssign; idxAssign++) 
                        {
                            lAttributes = lGridDispAss[idxAssign].Attributes;
                            if (lAttributes == null) {
                                _lDisplayAssign[idxAssign].GPUDisplayIdxPrefered = 0;
                                continue;
                            }
                            if (!int.TryParse(lAttributes.GetNamedItem("iDisplay")?.InnerText ?? string.Empty, 
                                                NumberStyles.Integer, CultureInfo.InvariantCulture, out iDisplay) 
                                || iDisplay < 0 || iDisplay >= qGPUDpyInfos) {
                                iDisplay = 0;
                            }
                            _lDisplayAssign[idxAssign].GPUDisplayIdxPrefered = iDisplay;

                        }

                        // Cells with no matching XML entry get preferred index 0.
                        for (; idxAssign < qAssignsList; idxAssign++) 
                            _lDisplayAssign[idxAssign].GPUDisplayIdxPrefered = 0;

                        Name = strName;

                        DisplayF = fResolF;
                        DesktopX = posDesktopX;
                        DesktopY = posDesktopY;
                        IsPrimaryDesktopDisplay = bIsPrimary;

                        // These values are written to the fields directly, bypassing their setters
                        // and the per-property CalcDesktopSz and CheckIsReady. A single
                        // CalcDesktopSz(false) then sizes the desktop without invalidating the
                        // ViewModel's desktop config, and the notifications are raised manually.
                        _DisplayW = iResolW;
                        _DisplayH = iResolH;
                        _DisplayR = iResolR;
                        _OverlapRow = wOverlapRow;
                        _OverlapCol = wOverlapCol;
                        CalcDesktopSz(false);

                        OnPropertyChanged("DisplayW");
                        OnPropertyChanged("DisplayH");
                        OnPropertyChanged("DisplayR");
                        OnPropertyChanged("OverlapRow");
                        OnPropertyChanged("OverlapCol");
                        OnPropertyChanged("DisplayResDesc");
                        return true;
                    }
                } catch {
                }
            }
            return false;
        }
        #endregion

        #endregion

        #region Interface implementations
        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
