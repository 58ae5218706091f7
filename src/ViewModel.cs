/*
 * Drives a WPF window that builds multi-display grid setups and applies them by running an
 * external command-line tool and a native validation library. The constructor finds the tool
 * executables next to the entry assembly, runs a GPU query and fills the GPU and display lists;
 * CheckIsInit then turns the query's exit code into IsInit and the status text. Readiness flows
 * from each GridConfig through CheckIsGridConfigListReady into IsReady, which gates the test,
 * apply and batch-file paths. Those paths join the grids' command lines with nextgrid, ExecTool
 * runs the tool, and ParseOpResponseRTF renders its XML reply as markup in InfoStr. Settings and
 * grids persist as XML in a per-user ini file.
 */
namespace ConfigureMosaicVM
{
    using ConfigureMosaicHlp;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Xml;



    /// <summary>
    /// Holds the whole state for the window: the detected GPUs and displays, the ordered list of
    /// grid configurations, the current selection, the option flags and the status text. Every
    /// bindable property raises PropertyChanged only when its value really changes, so bindings are
    /// not refreshed for no-op assignments.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Startup runs in a fixed order. First the temp file and ini path are prepared, then the
        /// tool paths are found. Next come the admin check and the GPU query. The init check comes
        /// last, because it reads the exit code and the display list that the query left behind.
        /// </summary>
        public ViewModel()
        {
            // The command is created first so that Cmd_Operation is never null, even if a later
            // step fails.
            this._Cmd_Operation = new DelegateCommand_OneParam<string>(OnCmd_Operation);

            // ensure that app data path exist
            string strSelf = Assembly.GetEntryAssembly().Location;
            // The entry assembly's file name without its extension names both the settings folder
            // and the ini file. For example, an executable named Tool.exe gives
            // LocalApplicationData\Tool\Tool.ini.
            string strSelfName = Path.GetFileNameWithoutExtension(strSelf);
            try
            {
                // The temp file receives redirected tool output when the tool runs elevated. An
                // empty path marks it as unavailable, and the finalizer skips deletion in that
                // case.
                this._TempFile = Path.GetTempFileName();
            }
            catch
            {
                this._TempFile = string.Empty;
            }

            try
            {
                // The folder is created before the file name is added. Any failure in this block
                // leaves the ini path empty, which makes both serialize methods return false when
                // they are called without an explicit file.
                this._DefaultIniFile = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), strSelfName);
                Directory.CreateDirectory(this._DefaultIniFile);
                this._DefaultIniFile = Path.Combine(this._DefaultIniFile, strSelfName);
                this._DefaultIniFile = Path.ChangeExtension(this._DefaultIniFile, "ini");

            }
            catch
            {
                this._DefaultIniFile = string.Empty;
            }

            // set default tool,save path for usage
            this._PathModule = Path.GetDirectoryName(strSelf);
            // Both tool executables are only looked for in the directory of the entry assembly. A
            // missing one is stored as an empty string, and ToolExist and PreferedTool test for
            // that.
            strSelf = Path.Combine(this._PathModule, "configureMosaic.exe");
            this.ToolFile = File.Exists(strSelf) ? strSelf : string.Empty;
            strSelf = Path.Combine(this._PathModule, "configureMosaic2.exe");
            this.ToolFile2 = File.Exists(strSelf) ? strSelf : string.Empty;

            // check if Administrator
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // IsUser is true when the process is not in the built-in Administrators role.
            this.IsUser = !principal.IsInRole(WindowsBuiltInRole.Administrator);

            // fill the list of available GPU and the related displays
            if (ExecTool(out this._LastExitCode, out this._LastResponse, this.PreferedTool, "query gpu"))
            {
                // This point is only reached when the query process started. At this stage desktop
                // config and admin mode are still off, so the query runs ToolFile directly with
                // redirected output. If ExecTool fails, the GPU lists keep their initial empty
                // collections, and GPUDisplayInfoQ reports -1.
                this.FillGPUList(ref this._LastResponse);
            }

            // check overall init state
            this.CheckIsInit();
        }

        /// <summary>
        /// Deletes the temp file created in the constructor. Exceptions are swallowed, because a
        /// finalizer must not throw.
        /// </summary>
        ~ViewModel()
        {
            try
            {
                if (!string.IsNullOrEmpty(this._TempFile) && File.Exists(this._TempFile))
                {
                    File.Delete(this._TempFile);
                }
            }
            catch
            {
            }
        }

        public string PathModule
        {
            get
            {
                return this._PathModule;
            }
        }

        /// <summary>
        /// IsReady is derived from IsInit, so both change notifications are raised together.
        /// </summary>
        public bool IsInit
        {
            get
            {
                return this._IsInit;
            }
            set
            {
                if (this._IsInit != value)
                {
                    this._IsInit = value;
                    this.OnPropertyChanged("IsInit");
                    this.OnPropertyChanged("IsReady");
                }
            }
        }

        /// <summary>
        /// All three conditions must hold: the tool is initialized, every grid is ready, and, if
        /// desktop config is on, the desktop layout has been validated. With desktop config off,
        /// the validity flag is ignored.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _IsInit && _IsGridConfigListReady && (!_IsDesktopConfig || _IsValidDesktopConfig);
            }
        }

        public bool IsGridConfigListReady
        {
            get
            {
                return this._IsGridConfigListReady;
            }
            // A change also refreshes the standard status message, so an incomplete-grid warning
            // appears or clears right away.
            set
            {
                if (this._IsGridConfigListReady != value)
                {
                    this._IsGridConfigListReady = value;
                    this.OnPropertyChanged("IsReady");
                    this.OnPropertyChanged("IsGridConfigListReady");

                    this.Info_StdMsg();
                }
            }
        }

        public bool IsUser
        {
            get
            {
                return this._IsUser;
            }
            set
            {
                if (this._IsUser != value)
                {
                    this._IsUser = value;
                    this.OnPropertyChanged("IsUser");
                }
            }
        }

        public ObservableCollection<GridConfig> GridConfigList
        {
            get
            {
                return this._lGridConfig;
            }
        }

        /// <summary>
        /// Holds an index into GridConfigList; -1 means nothing is selected. OnCmd_Operation sets
        /// -1 while a tool run is in progress and restores the index afterwards.
        /// </summary>
        public int CurrGridConfigSel
        {
            get
            {
                return this._iCurrGridConfig;
            }
            set
            {
                if (this._iCurrGridConfig != value)
                {
                    this._iCurrGridConfig = value;
                    this.OnPropertyChanged("CurrGridConfigSel");
                }
            }
        }

        public ObservableCollection<GPUInfo> GPUInfoList
        {
            get
            {
                return _lGPUInfo;
            }

            set
            {
                this._lGPUInfo = value;
                this.OnPropertyChanged("GPUInfoList");
            }
        }

        public ObservableCollection<GPUDisplayInfo> GPUDisplayInfoList
        {
            get
            {
                return _lGPUDisplayInfo;
            }

            // Replacing the list also signals GPUDisplayInfoQ, because that count is derived from
            // the list.
            set
            {
                _lGPUDisplayInfo = value;
                this.OnPropertyChanged("GPUDisplayInfoQ");
                this.OnPropertyChanged("GPUDisplayInfoList");
            }
        }
        /// <summary>
        /// Index 0 of the display list is the "Not selected" placeholder added by FillGPUList, so
        /// the real display count is Count - 1. For example, 4 entries give 3 displays. An empty
        /// list gives -1, and null is treated as one entry and gives 0.
        /// </summary>
        public int GPUDisplayInfoQ
        {
            get
            {
                return (this._lGPUDisplayInfo != null ? this._lGPUDisplayInfo.Count : 1) - 1;
            }
        }


        /// <summary>
        /// Holds inline markup, not plain text: LineBreak and Span elements produced by the
        /// _FmtRTF_ templates.
        /// </summary>
        public string InfoStr
        {
            get
            {
                return this._InfoStr;
            }
            set
            {
                if (this._InfoStr != value)
                {
                    this._InfoStr = value;
                    this.OnPropertyChanged("InfoStr");
                }
            }
        }

        public bool UseForceChange
        {
            get
            {
                return this._UseForceChange;
            }
            set
            {
                if (this._UseForceChange != value)
                {
                    this._UseForceChange = value;
                    this.OnPropertyChanged("UseForceChange");
                }
            }
        }

        public bool UseAsAdmin
        {
            get
            {
                return this._UseAsAdmin;
            }
            set
            {
                if (this._UseAsAdmin != value)
                {
                    this._UseAsAdmin = value;
                    this.OnPropertyChanged("UseAsAdmin");
                }
            }
        }

        public bool IsDisplaySelMode
        {
            get
            {
                return this._IsDisplaySelMode;
            }
            // The backing field is not assigned here. ChangeDisplaySelMode sets it, and it must
            // first release or reassign the displays in a fixed order.
            set
            {
                if (this._IsDisplaySelMode != value)
                {
                    this.ChangeDisplaySelMode(value);
                    this.OnPropertyChanged("IsDisplaySelMode");
                }
            }
        }

        public bool IsAutoConfigOnNew
        {
            get
            {
                return this._IsAutoConfigOnNew;
            }
            set
            {
                if (this._IsAutoConfigOnNew != value)
                {
                    this._IsAutoConfigOnNew = value;
                    this.OnPropertyChanged("IsAutoConfigOnNew");
                }
            }
        }

        public bool IsDesktopConfig
        {
            get
            {
                return this._IsDesktopConfig;
            }
            set
            {
                if (this._IsDesktopConfig != value)
                {
                    this._IsDesktopConfig = value;
                    this.OnPropertyChanged("IsDesktopConfig");
                    this.OnPropertyChanged("IsReady");

                    this.Info_StdMsg();
                }
            }
        }

        public bool IsManualBatch
        {
            get
            {
                return this._IsManualBatch;
            }
            set
            {
                if (this._IsManualBatch != value)
                {
                    this._IsManualBatch = value;
                    this.OnPropertyChanged("IsManualBatch");
                }
            }
        }

        public bool IsValidDesktopConfig
        {
            get
            {
                return this._IsValidDesktopConfig;
            }
            // Unlike the other setters, this one refreshes the status message even when the value
            // does not change, so every validation attempt updates InfoStr.
            set
            {
                if(this._IsValidDesktopConfig!=value)
                {
                    this._IsValidDesktopConfig = value;
                    this.OnPropertyChanged("IsValidDesktopConfig");
                    this.OnPropertyChanged("IsReady");
                }
                this.Info_StdMsg();
            }
        }

        public DelegateCommand_OneParam<string> Cmd_Operation
        {
            get
            {
                return _Cmd_Operation;
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles the test, apply and disable commands. It builds a single parameter string, runs
        /// the tool off the UI thread and shows the parsed result. During the run, IsInit is false,
        /// which makes IsReady false as well. On return, the command line and the exit code are in
        /// _LastResponse and _LastExitCode.
        /// </summary>
        protected async void OnCmd_Operation(string op)
        {
            if (!this._IsInit)
            {
                this.InfoStr = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                    "Application is not initialized");
                return;
            }

            string strCmdLn;
            bool bSend = false;
            bool bExec = false;
            bool bWithGrids;
            int iCurrGC = this._iCurrGridConfig;
            string strParam = string.Empty;

            // The force flag goes before the verb, for example "--force set ...".
            if(this._UseForceChange)
            {
                strParam += "--force ";
            }

            // Test and apply need every grid to be ready. Apply additionally sets bSend, which
            // saves the settings before the tool runs.
            if (op == "test" || op == "apply")
            {
                if (!this.IsReady)
                {
                    this.InfoStr = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>", "Application is not ready");
                    return;
                }

                bWithGrids = true;
                if (op == "apply")
                {
                    bSend = true;
                    strParam += "set ";
                }
                else
                {
                    strParam += "test ";
                }
            }
            else if (op == "disable")
            {
                // Disable sends no grid definitions, so it asks for confirmation and passes only
                // the verb.
                if (!MessageWndBase.ShowMsgWnd(MessageWndTyp.YesNo, Application.Current.MainWindow,
                    "All displays/mosaic groups will be deactivated and\n"
                    + "the first display will be activated with default resolution.\n\n"
                    + "Do you want to continue?", "Question", MessageWndIcon.Question))
                {
                    return;
                }
                bWithGrids = false;
                strParam += "disable";
            }
            else
            {
                this.InfoStr = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                    "Unknown command");
                return;
            }

            // Only grids whose GetCmdLnStr returns true take part. The first one is appended
            // directly and each later one after " nextgrid ". For example, with grid 0 invalid and
            // grids 1 and 2 valid, the result is "set A nextgrid B".
            if (bWithGrids)
            {
                int q = 0;
                int l = this._lGridConfig.Count;
                bool bMn = this._IsDisplaySelMode;
                bool bDsk = this._IsDesktopConfig && this._IsValidDesktopConfig;

                // append command-line for first valid grid
                for (; q < l; q++)
                {
                    if (this._lGridConfig[q].GetCmdLnStr(out strCmdLn, bMn, bDsk))
                    {
                        strParam += strCmdLn;
                        break;
                    }
                }
                // This steps past the grid that ended the first loop. If no grid was valid, q
                // becomes l + 1 and the second loop does not run.
                q++;

                // append command-line for all the next valid grid with grid separator
                for (; q < l; q++)
                {
                    if (this._lGridConfig[q].GetCmdLnStr(out strCmdLn, bMn, bDsk))
                    {
                        strParam += " nextgrid " + strCmdLn;
                    }
                }
            }

            if (bSend)
            {
                // Apply saves the current setup to the default ini file first; this save is
                // skipped without error if that path is empty.
                this.SerializeToFileXml(null);
            }

            // The selection is cleared and IsInit is dropped while the tool runs, so bound
            // controls are disabled. Both are restored at the end, whatever the outcome.
            this.IsInit = false;
            this.CurrGridConfigSel = -1;
            this.InfoStr = string.Format("Performing Operation " + _FmtRTF_Highlighted + "<LineBreak/>"
                + "Please wait ...<LineBreak/>", op.ToUpper());

            // run command line
            await Task.Run(() => { bExec = this.ExecTool(out this._LastExitCode, out this._LastResponse, this.PreferedTool, strParam); });
            // bExec is true whenever the process started, even with a non-zero exit code.
            // ParseOpResponseRTF then tells success from failure.
            if (bExec)
            {
                this.ParseOpResponseRTF(op, ref strParam, ref this._LastResponse, this._LastExitCode);
            }
            else
            {
                this.InfoStr = string.Format("Error: " + _FmtRTF_Error
                    + " \"" + this._ToolFile + "\".<LineBreak/>",
                    "Could not start");
            }

            // The restore runs after both branches, so a failed start also re-enables the UI and
            // the previous selection.
            this.CurrGridConfigSel = iCurrGC;
            this.IsInit = true;
        }

        /// <summary>
        /// Shows a warning only when grids exist. An incomplete grid takes priority over an
        /// unvalidated desktop layout. Otherwise it falls back to Ready, Initialized or Not
        /// Initialized.
        /// </summary>
        protected void Info_StdMsg()
        {
            if (this._lGridConfig.Count > 0)
            {
                if (!this._IsGridConfigListReady)
                {
                    this.InfoStr = string.Format("Warning: " + _FmtRTF_Warning + ".<LineBreak/>",
                        "At least one grid definition is not configured completely");
                    return;
                } 
                else if(this._IsDesktopConfig && !this._IsValidDesktopConfig)
                {
                    this.InfoStr = string.Format("Warning: " + _FmtRTF_Warning + ".<LineBreak/>", "Please control/adjust desktop grid positions");
                    return;
                }
            }

            this.InfoStr = this.IsReady ? "Ready" : (this.IsInit ? "Initialized" : "Not Initialized");
        }

        /// <summary>
        /// Reads the exit code of the startup GPU query. It sets InfoStr and IsInit, then rechecks
        /// grid readiness, because that check returns false while IsInit is false.
        /// </summary>
        protected void CheckIsInit()
        {
            bool bInit = false;
            string strStatus = string.Empty;

            if (this.ToolExist)
            {
                // Exit codes 0 and 1 count as a completed query, and 1 adds a warning line.
                // Initialization also needs at least one real display, so a query that lists none
                // still fails. Code 2 is reported as invalid parameters, and any other code,
                // including -1 from a failed start, as an unknown error.
                if (this._LastExitCode == 0 || this._LastExitCode == 1)
                {
                    if (this._LastExitCode == 1)
                    {
                        strStatus = string.Format("Warning: " + _FmtRTF_Warning + ".<LineBreak/>",
                            "\"" + this._ToolFile + "\" answers with a warning");
                    }

                    // last operation was a success
                    if (this.GPUDisplayInfoQ > 0)
                    {
                        strStatus += string.Format("{0}.<LineBreak/>", "Initialized");
                        bInit = true;
                    }
                    else
                    {
                        strStatus += string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                            "No displays detected");
                    }
                }
                else
                {
                    // last operation was a failure
                    if (this._LastExitCode == 2)
                    {
                        strStatus = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                            string.Format("The command or parameters are invalid ({0})", this._LastExitCode));
                    }
                    else
                    {
                        strStatus = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                                "An unknown error occurs");
                    }
                }
            }
            else
            {
                strStatus = string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>",
                    "\"configureMosaic.exe\" app was not found");
            }

            this.InfoStr = strStatus;
            this.IsInit = bInit;
            this.CheckIsGridConfigListReady();
        }

        /// <summary>
        /// Parses the query XML into two new collections, physical GPUs with their displays, and a
        /// flat display list. Both are assigned in one step at the end. It returns true when at
        /// least one GPU was accepted. Null, empty or malformed input leaves both lists empty,
        /// without the placeholder.
        /// </summary>
        protected bool FillGPUList(ref string strParse)
        {
            if (!string.IsNullOrEmpty(strParse))
            {
                try
                {
                    int iGPUD;
                    uint iTmp;

                    int iDispID = 0;
                    int iGPUID = -1;

                    XmlDocument doc = new XmlDocument();
                    ObservableCollection<GPUInfo> lGPUInfo = new ObservableCollection<GPUInfo>();
                    ObservableCollection<GPUDisplayInfo> lGPUDisplayInfo = new ObservableCollection<GPUDisplayInfo>();

                    GPUInfo gpui;
                    GPUDisplayInfo gdi;

                    // Index 0 is reserved for the placeholder, so real displays start at index 1
                    // and the display counter starts at 1.
                    gdi = new GPUDisplayInfo();
                    gdi.Name = "Not selected";
                    gdi.ShortName = "Not selected";
                    lGPUDisplayInfo.Add(gdi);
                    iDispID++;

                    doc.LoadXml(strParse);
                    foreach (XmlNode xnPGPU in doc.SelectNodes("query/physicalgpus/physgpu"))
                    {
                        // The GPU index advances for every physgpu node, including skipped ones,
                        // so GPUDisplayPos keeps the node's position in the XML. The per-GPU
                        // display index does the same for display nodes.
                        iGPUID++;
                        gpui = new GPUInfo();
                        // A GPU is dropped when its gpuid attribute is missing, is not hex, or
                        // parses to zero. Its displays are then not added either.
                        if (this.GetAsHex(out iTmp, xnPGPU.Attributes.GetNamedItem("gpuid")?.InnerText)
                            && iTmp!=0)
                        {
                            gpui.GPUID = iTmp;

                            gpui.Name = xnPGPU.SelectSingleNode("name")?.InnerText ?? string.Empty;
                            iGPUD = -1;

                            foreach (XmlNode xnDsp in xnPGPU.SelectNodes("displays/display"))
                            {
                                iGPUD++;
                                gdi = new GPUDisplayInfo();
                                // A display is kept only when both displayid and outputid parse as
                                // non-zero hex. It is then added to its GPU and to the flat list.
                                if (this.GetAsHex(out iTmp, xnDsp.Attributes.GetNamedItem("displayid")?.InnerText)
                                    && iTmp != 0)
                                {
                                    gdi.DisplayID = iTmp;
                                    if (this.GetAsHex(out iTmp, xnDsp.Attributes.GetNamedItem("outputid")?.InnerText)
                                        && iTmp != 0)
                                    {
                                        gdi.OutputID = iTmp;
                                        gdi.StrType = xnDsp.Attributes.GetNamedItem("type")?.InnerText ?? string.Empty;
                                        gdi.Name = xnDsp.SelectSingleNode("name")?.InnerText ?? string.Empty;
                                        gdi.ShortNameOrg = xnDsp.SelectSingleNode("shortname")?.InnerText ?? string.Empty;
                                        // Short names are numbered in the order displays were
                                        // accepted across all GPUs. For example, two displays on
                                        // the first GPU and one on the second give Display 1, 2
                                        // and 3.
                                        gdi.ShortName = string.Format("Display {0}", iDispID);
                                        gdi.DisplayPos = new GPUDisplayPos(iGPUID, iGPUD, false);

                                        gpui.ChildList.Add(gdi);

                                        lGPUDisplayInfo.Add(gdi);
                                        iDispID++;
                                    }
                                }
                            }

                            lGPUInfo.Add(gpui);
                        }
                    }

                    this.GPUInfoList = lGPUInfo;
                    this.GPUDisplayInfoList = lGPUDisplayInfo;
                    // The display list is assigned even when no GPU was accepted. It then holds
                    // only the placeholder, and GPUDisplayInfoQ is 0.
                    return lGPUInfo.Count > 0;
                }
                catch
                {
                }
            }

            // This is reached on empty input and when XML parsing throws; the lists are then
            // replaced with empty collections.
            this.GPUInfoList = new ObservableCollection<GPUInfo>();
            this.GPUDisplayInfoList = new ObservableCollection<GPUDisplayInfo>();
            return false;
        }

        /// <summary>
        /// Swaps in a loaded set of grids. The old grids are destroyed first and the display mode
        /// is set before the new ones are added. Each new grid is then set up for that mode, and
        /// the selection is clamped to the new list.
        /// </summary>
        protected void ReplaceGridConfigList(IList<GridConfig> lNew, int iNewSel, bool bDispSelMode)
        {
            int iTmp;
            GridConfig gc;
            int l = this._lGridConfig.Count;

            if (l > 0)
            {
                this.IsGridConfigListReady = false;
                this.CurrGridConfigSel = -1;
                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    // Readiness and selection are cleared before the old grids are destroyed, so
                    // no binding sees a ready state for grids that are being torn down.
                    this._lGridConfig[iTmp].Destroy();
                }
                this._lGridConfig.Clear();
            }

            // The mode switch runs while the list is empty, so ChangeDisplaySelMode only resets
            // the display flags; it does not touch any grids.
            this.IsDisplaySelMode = bDispSelMode;
            l = lNew != null ? lNew.Count : 0;
            if (bDispSelMode)
            {
                // display selection mode

                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    gc = lNew[iTmp];
                    // In display selection mode, each grid applies its preferred display
                    // assignments before it is added.
                    gc.SetPreferedDisplayAssigns();
                    this._lGridConfig.Add(gc);
                }
            }
            else
            {
                // free setup mode

                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    gc = lNew[iTmp];
                    this._lGridConfig.Add(gc);
                    // In free setup mode, a grid is added before CheckIsReady, so each grid is
                    // checked after all grids before it are in the list.
                    gc.CheckIsReady(false);
                }
            }

            // A negative index clears the selection, and an index past the end selects the last
            // grid. For example, iNewSel 5 with 3 grids selects index 2, and with no grids selects
            // -1.
            if (iNewSel < 0)
            {
                this.CurrGridConfigSel = -1;
            }
            else if (iNewSel >= l)
            {
                this.CurrGridConfigSel = l > 0 ? l - 1 : -1;
            }
            else
            {
                this.CurrGridConfigSel = iNewSel;
            }
            this.CheckIsGridConfigListReady();
        }

        /// <summary>
        /// Switches the mode and keeps display assignments consistent with it. Entering selection
        /// mode frees every display before grids reapply their preferences. Leaving it unassigns
        /// every grid before grids recheck their readiness under the new flag. The field is set
        /// between those steps, so the first step runs under the old mode and the second under the
        /// new one.
        /// </summary>
        protected void ChangeDisplaySelMode(bool bDispSelMode)
        {
            if (this._IsDisplaySelMode == bDispSelMode)
            {
                return;
            }

            int iTmp;
            int l = this._lGridConfig.Count;
            int d = this._lGPUDisplayInfo != null ? this._lGPUDisplayInfo.Count : 0;
            if (bDispSelMode)
            {
                // enter display selection mode

                // unassign all displays prior change mode!
                for (iTmp = 1; iTmp < d; iTmp++)
                {
                    // The loop starts at 1 so that the placeholder at index 0 is never touched.
                    this._lGPUDisplayInfo[iTmp].IsUnused = true;
                }
                this._IsDisplaySelMode = bDispSelMode;

                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    this._lGridConfig[iTmp].SetPreferedDisplayAssigns();
                }
            }
            else
            {
                // enter free setup mode

                // unassign all displays prior change mode!
                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    // The grids release their own assignments here, instead of the display flags
                    // being reset directly.
                    this._lGridConfig[iTmp].UnassignAll();
                }
                this._IsDisplaySelMode = bDispSelMode;

                for (iTmp = 0; iTmp < l; iTmp++)
                {
                    this._lGridConfig[iTmp].CheckIsReady(false);
                }
            }
        }

        /// <summary>
        /// Grid IDs are never zero or negative. In an unchecked context, an increment past
        /// int.MaxValue wraps to int.MinValue, which is then replaced by 1.
        /// </summary>
        protected int GetNextID()
        {
            this._iLastID++;
            if (this._iLastID <= 0)
            {
                this._iLastID = 1;
            }
            return this._iLastID;
        }

        /// <summary>
        /// The list counts as ready only when the tool is initialized, at least one grid exists,
        /// and every grid reports IsReady. The loop stops at the first grid that is not ready, so l
        /// == q exactly when all of them passed.
        /// </summary>
        public void CheckIsGridConfigListReady()
        {
            bool bReady = false;
            int l;
            int q = this._IsInit ? this._lGridConfig.Count : 0;
            if (q > 0)
            {
                // check if all sub grids are ready
                for (l = 0; l < q; l++)
                {
                    if (!this._lGridConfig[l].IsReady)
                    {
                        break;
                    }
                }
                if (l == q)
                {
                    bReady = true;
                }
            }
            this.IsGridConfigListReady = bReady;
        }

        /// <summary>
        /// Gives how many displays are still free for a grid, based on the grids before it in the
        /// list. For example, 5 entries (4 real displays) and earlier grids using 2 and 1 leave 1.
        /// It returns 0 for a grid that is not in the list, or when nothing is left.
        /// </summary>
        public int RemainingGPUDisplaysFor(GridConfig gc)
        {
            int iStart;
            int iIdx = this._lGridConfig.IndexOf(gc);
            int iRemain = this._lGPUDisplayInfo != null ? this._lGPUDisplayInfo.Count : 0;
            if (iIdx < 0)
            {
                return 0;
            }

            iRemain--;
            for (iStart = 0; iStart < iIdx; iStart++)
            {
                iRemain -= this._lGridConfig[iStart].DisplayQ;
            }

            if (iRemain <= 0)
            {
                return 0;
            }
            return iRemain;
        }

        /// <summary>
        /// Marks a grid's block of displays as used or unused. It can then walk the following grids
        /// and release the displays past the last block. The block starts at Count - qRemain, so
        /// the caller's remaining count must come from RemainingGPUDisplaysFor for this grid.
        /// </summary>
        public void SetGPUDisplaysFor(GridConfig gc, int qRemain, bool bCheckOther)
        {
            bool bSet;
            int iEnd;
            int iStart;
            int iIdx = this._lGridConfig.IndexOf(gc);
            int iGPUDs = this._lGPUDisplayInfo != null ? this._lGPUDisplayInfo.Count : 0;

            if(iIdx < 0 || iGPUDs <= 1)
            {
                return;
            }

            // For example, 5 entries with qRemain 4 give iStart 1. A grid using 2 displays then
            // covers indices 1 and 2, and iEnd is capped at Count so the block never runs past the
            // list.
            iStart = iGPUDs - qRemain;
            iEnd = Math.Min(iStart + gc.DisplayQ, iGPUDs);

            // display in use?
            bSet = !gc.IsReady;
            // The displays are marked used when the grid is ready and unused when it is not. After
            // the loop, iStart points just past this grid's block, where the following grids
            // begin.
            for(; iStart < iEnd; iStart ++)
            {
                this._lGPUDisplayInfo[iStart].IsUnused = bSet;
            }

            if (bCheckOther)
            {
                int l = this._lGridConfig.Count;

                // move toward end
                iEnd = l;
                // Each following grid moves iStart past its own block and rechecks its readiness
                // in list order. The running start index is not handed to them, so their own
                // checks are expected to recompute it.
                for (iIdx++; iIdx < iEnd; iIdx++)
                {
                    gc = this._lGridConfig[iIdx];
                    iStart += gc.DisplayQ;
                    gc.CheckIsReady(false);
                }

                // unassign remaining displays
                for (; iStart < iGPUDs; iStart ++)
                {
                    // Displays beyond the last grid's block are released, because no grid can be
                    // using them.
                    this._lGPUDisplayInfo[iStart].IsUnused = true;
                }
            }
        }

        /// <summary>
        /// Removes the selected grid, destroying it first. Afterwards the same index stays
        /// selected, or the new last index if the removed grid was last. For example, deleting
        /// index 2 of 3 selects 1. The desktop layout must then be validated again.
        /// </summary>
        public void DeleteCurrGridConfig()
        {
            int l = this._lGridConfig.Count - 1;
            if (this._iCurrGridConfig < 0 || this._iCurrGridConfig > l)
            {
                return;
            }

            int iSel = this._iCurrGridConfig;
            GridConfig gc = this._lGridConfig[this._iCurrGridConfig];
            gc.Destroy();
            this._lGridConfig.Remove(gc);
            if (l > 0)
            {
                this.CurrGridConfigSel = iSel >= l ? l - 1 : iSel;
            }
            this.IsValidDesktopConfig = false;
            this.CheckIsGridConfigListReady();
        }

        /// <summary>
        /// Appends a new grid with the next ID and selects it. The grid is added before Init runs,
        /// and any earlier desktop validation is discarded.
        /// </summary>
        public void AddGridConfig(bool bMosaic)
        {
            int iIdx = this._lGridConfig.Count;
            GridConfig gc = new GridConfig(this.GetNextID(), this);
            this._lGridConfig.Add(gc);
            gc.Init(1, 2, bMosaic, true);
            this.CurrGridConfigSel = iIdx;
            this.IsValidDesktopConfig = false;
            this.CheckIsGridConfigListReady();
        }

        /// <summary>
        /// Swaps the selected grid with its neighbour. Nothing happens without a selection or at
        /// either end of the list.
        /// </summary>
        public void MoveCurrGridConfig(bool up)
        {
            if (this._iCurrGridConfig < 0)
            {
                return;
            }

            int iNew;
            if (up)
            {
                iNew = this._iCurrGridConfig - 1;
                if (iNew < 0)
                {
                    return;
                }
            }
            else
            {
                iNew = this._iCurrGridConfig + 1;
                if (iNew >= this._lGridConfig.Count)
                {
                    return;
                }
            }

            int iOld = this._iCurrGridConfig;

            this._lGridConfig.Move(iOld, iNew);

            if (!this._IsDisplaySelMode)
            {
                // check ready state of the changed configs
                int iCnt = this._lGridConfig.Count;
                // In free setup mode, display blocks follow list order, so every grid from the
                // lower of the two indices to the end is rechecked.
                for (iOld = Math.Min(iNew, iOld); iOld < iCnt; iOld++)
                {
                    this._lGridConfig[iOld].CheckIsReady(false);
                }
            }
        }

        /// <summary>
        /// Writes the options, the main window position and all grids as XML. A null or empty file
        /// name means the default ini. It returns false when the tool is not initialized, when no
        /// path is available, or when any write or grid serialization fails.
        /// </summary>
        public bool SerializeToFileXml(string strFile)
        {
            if (!this._IsInit)
            {
                return false;
            }

            if (string.IsNullOrEmpty(strFile))
            {
                if(string.IsNullOrEmpty(this._DefaultIniFile))
                {
                    return false;
                }
                strFile = this._DefaultIniFile;
            }

            bool bRet = false;
            XmlWriter xw = null;
            try
            {
                int q;
                XmlWriterSettings xs = new XmlWriterSettings();
                Window mwnd = Application.Current.MainWindow;

                xs.Encoding = System.Text.Encoding.UTF8;
                xs.CloseOutput = true;
                // CloseOutput makes closing the writer also close the file stream.
                xw = XmlWriter.Create(strFile, xs);

                xw.WriteStartDocument();

                xw.WriteStartElement("LORRINEX");

                xw.WriteStartElement("Common");
                    // Booleans are written with the invariant culture, as True or False, which
                    // bool.TryParse reads back in SerializeFromFileXml.
                    xw.WriteAttributeString("bForceChanges", this._UseForceChange.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("bAsAdmin", this._UseAsAdmin.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("bDispSelMode", this._IsDisplaySelMode.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("bAutoConfigOnNew", this._IsAutoConfigOnNew.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("bManualBatch", this._IsManualBatch.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("bDesktopConfig", this._IsDesktopConfig.ToString(CultureInfo.InvariantCulture));
                if(mwnd != null)
                    {
                        xw.WriteAttributeString("mainWnd.Top", mwnd.Top.ToString(CultureInfo.InvariantCulture));
                        xw.WriteAttributeString("mainWnd.Left", mwnd.Left.ToString(CultureInfo.InvariantCulture));
                    }
                    xw.WriteEndElement();

                    xw.WriteStartElement("GridConfigs");

                    // qDisplays includes the placeholder entry. The load path compares it with the
                    // current display list to reject files written for a larger setup.
                    q = this._lGPUDisplayInfo != null ? this._lGPUDisplayInfo.Count : 0;
                    xw.WriteAttributeString("qDisplays", q.ToString(CultureInfo.InvariantCulture));
                    xw.WriteAttributeString("iSel", this._iCurrGridConfig.ToString(CultureInfo.InvariantCulture));

                    // Grids are written only when displays exist, so a file saved without detected
                    // displays holds an empty GridConfigs element.
                    q = q <= 0 ? 0 : (this._lGridConfig?.Count ?? 0);
                    if (q > 0)
                    {
                        foreach (GridConfig gc in this._lGridConfig)
                        {
                            if (!gc.SerializeToXml(ref xw))
                            {
                                // Any grid that fails to serialize aborts the save through the
                                // catch, so the method returns false.
                                throw new Exception();
                            }
                        }
                    }
                    xw.WriteEndElement();
                xw.WriteEndElement();

                bRet = true;
            }
            catch
            {
            }
            finally
            {
                // The writer is flushed and closed on every path, including after a failure, so
                // the file keeps whatever was written up to that point.
                if(xw != null)
                {
                    xw.Flush();
                    xw.Close();
                }
            }
            return bRet;
        }

        /// <summary>
        /// Loads settings and grids from XML, by default from the ini file. The file is rejected
        /// when the tool is not initialized, the file is missing, GridConfigs or qDisplays is
        /// missing, or qDisplays is out of range. Parsed grids and options are applied only when
        /// the Common element is present.
        /// </summary>
        public bool SerializeFromFileXml(string strFile, bool bWithMainWndPos = false)
        {
            if (!this._IsInit)
            {
                return false;
            }

            if (string.IsNullOrEmpty(strFile))
            {
                if (string.IsNullOrEmpty(this._DefaultIniFile))
                {
                    return false;
                }
                strFile = this._DefaultIniFile;
            }
            if (!File.Exists(strFile))
            {
                return false;
            }

            bool bRet = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs are not fetched while loading.
                doc.XmlResolver = null;

                bool bFlag;
                GridConfig gc;
                int i, q, iSel;
                XmlNode xnRoot;
                XmlNode xnSel;
                XmlNodeList xnlGC;
                XmlAttributeCollection xac;

                bool bSerMode = this.IsDisplaySelMode;
                List<GridConfig> lGC = new List<GridConfig>();

                doc.Load(strFile);

                xnRoot = doc.DocumentElement;
                if (xnRoot == null)
                {
                    return false;
                }

                xnSel = xnRoot.SelectSingleNode("GridConfigs");
                if ( ( xac = xnSel?.Attributes) == null)
                {
                    return false;
                }
                if (!int.TryParse(xac.GetNamedItem("qDisplays")?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out q))
                {
                    q = -1;
                }
                // qDisplays must be between 1 and the current display count, placeholder included.
                // For example, a file saved with 5 entries cannot be loaded when only 3 entries
                // exist now.
                if(q <= 0 || q > this._lGPUDisplayInfo.Count)
                {
                    return false;
                }
                // An unparsable selection becomes -1. The comparison is with qDisplays, and
                // ReplaceGridConfigList later clamps the index to the actual number of grids.
                if (!int.TryParse(xac.GetNamedItem("iSel")?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out iSel) || iSel>=q)
                {
                    iSel = -1;
                }

                xnlGC = xnSel.SelectNodes("GridConfig");
                q = xnlGC != null ? xnlGC.Count : 0;
                for (i = 0; i < q; i++)
                {
                    // Each grid node gets a fresh ID even if its parse fails, and failed grids are
                    // simply left out.
                    gc = new GridConfig(this.GetNextID(), this);
                    if (gc.SerializeFromXml(xnlGC[i]))
                    {
                        lGC.Add(gc);
                    }
                }

                // Missing or unparsable flags fall back to false, except bDispSelMode and
                // bAutoConfigOnNew, which default to true like their fields.
                if ((xac = xnRoot.SelectSingleNode("Common")?.Attributes) != null)
                {
                    if (!bool.TryParse(xac.GetNamedItem("bForceChanges")?.InnerText, out bFlag))
                    {
                        bFlag = false;
                    }
                    this.UseForceChange = bFlag;

                    if (!bool.TryParse(xac.GetNamedItem("bAsAdmin")?.InnerText, out bFlag))
                    {
                        bFlag = false;
                    }
                    this.UseAsAdmin = bFlag;

                    // The display mode is only stored here, so that ReplaceGridConfigList can
                    // switch modes and reassign displays in one step.
                    if (!bool.TryParse(xac.GetNamedItem("bDispSelMode")?.InnerText, out bFlag))
                    {
                        bFlag = true;
                    }
                    bSerMode = bFlag;

                    if (!bool.TryParse(xac.GetNamedItem("bAutoConfigOnNew")?.InnerText, out bFlag))
                    {
                        bFlag = true;
                    }
                    this.IsAutoConfigOnNew = bFlag;

                    if (!bool.TryParse(xac.GetNamedItem("bManualBatch")?.InnerText, out bFlag))
                    {
                        bFlag = false;
                    }
                    this.IsManualBatch = bFlag;

                    if (!bool.TryParse(xac.GetNamedItem("bDesktopConfig")?.InnerText, out bFlag))
                    {
                        bFlag = false;
                    }
                    this.IsDesktopConfig = bFlag;

                    // The window is moved only when the caller asks for it and both coordinates
                    // parse; with one parsed value alone, nothing changes.
                    Window mwnd = bWithMainWndPos ? Application.Current.MainWindow : null;
                    if(mwnd != null)
                    {
                        double dX, dY;
                        if (double.TryParse(xac.GetNamedItem("mainWnd.Top")?.InnerText ?? string.Empty, NumberStyles.Float, CultureInfo.InvariantCulture, out dY))
                        {
                            if (double.TryParse(xac.GetNamedItem("mainWnd.Left")?.InnerText ?? string.Empty, NumberStyles.Float, CultureInfo.InvariantCulture, out dX))
                            {
                                mwnd.Top = dY;
                                mwnd.Left = dX;
                            }
                        }
                    }

                    // IsDesktopConfig was already set above, so the desktop layout check runs on
                    // the new grids. When desktop config is off, the validity flag is cleared
                    // instead.
                    this.ReplaceGridConfigList(lGC, iSel, bSerMode);
                    if(this._IsDesktopConfig)
                    {
                        this.ValidateDesktopConfig();
                    }
                    else
                    {
                        this.IsValidDesktopConfig = false;
                    }
                }

                bRet = true;
            }
            catch
            {
            }
            return bRet;
        }

        /// <summary>
        /// Writes a batch file that reproduces the current setup with ToolFile. It needs IsReady
        /// and a non-empty path. It returns false on any write error, without a partial result.
        /// </summary>
        public bool CreateBatchFile(string strFile)
        {
            if (this.IsReady && !string.IsNullOrEmpty(strFile))
            {
                try
                {
                    string strCmd;
                    int iMn; // write main config or unused display

                    int q = this._lGridConfig.Count;
                    string strHlpParam = string.Empty;
                    string strParam = string.Empty;
                    bool bMn = this._IsDisplaySelMode;
                    bool bDsk = this._IsDesktopConfig && this._IsValidDesktopConfig;

                    if (this._UseForceChange)
                    {
                        strHlpParam += "--force ";
                    }

                    // This uses the same first-grid and nextgrid joining as OnCmd_Operation, so
                    // the batch file gets the same grid sequence.
                    for (iMn = 0; iMn < q; iMn++)
                    {
                        if (this._lGridConfig[iMn].GetCmdLnStr(out strCmd, bMn, bDsk))
                        {
                            strParam += strCmd;
                            break;
                        }
                    }

                    iMn++;
                    for (; iMn < q; iMn++)
                    {
                        if (this._lGridConfig[iMn].GetCmdLnStr(out strCmd, bMn, bDsk))
                        {
                            strParam += " nextgrid " + strCmd;
                        }
                    }

                    // The interactive script runs test first, then asks before running set. cmd's
                    // IF ERRORLEVEL n is true when the exit code is n or higher, so checks go from
                    // high to low. For example, exit 1 skips the first block and reaches the
                    // warning prompt, while exit 3 reports a failed test. The answers y, j, ja and
                    // yes, in any case, continue to set.
                    if (this._IsManualBatch)
                    {
                        strCmd = "@ECHO off\n"
                                 + "ECHO.\n"
                                 + "ECHO used flags: " + strHlpParam + "\n"
                                 + "ECHO used configuration: " + strParam + "\n"
                                 + "ECHO.\n"
                                 + "ECHO Please wait while testing the specified configuration ...\n"
                                 + "ECHO.\n"
                                 + "\"" + this._ToolFile + "\" " + strHlpParam + "test " + strParam + "\n"
                                 + "ECHO.\n"
                                 + "\n"
                                 + "IF ERRORLEVEL 2 (\n"
                                 + "  IF ERRORLEVEL 3 (\n"
                                 + "    ECHO !! Testing the configuration failed !!\n"
                                 + "    ECHO Please take a look into the report to identify the problems!\n"
                                 + "  ) ELSE (\n"
                                 + "      ECHO !! Testing the configuration failed with error: \"The command or parameters are invalid.\" !!\n"
                                 + "  )\n"
                                 + "  ECHO Please control the used configuration and try again!\n"
                                 + "  ECHO.\n"
                                 + "  GOTO Finish\n"
                                 + ")\n"
                                 + "IF ERRORLEVEL 0 (\n"
                                 + "  IF ERRORLEVEL 1 (\n"
                                 + "    ECHO !! Testing the configuration was successful but reports warnings/errors. !!\n"
                                 + "    ECHO Please take a look into the report to identify the problems!\n"
                                 + "    ECHO Do you want to try to apply anyway?\n"
                                 + "  ) ELSE (\n"
                                 + "    ECHO Testing the configuration was successful.\n"
                                 + "    ECHO Do you want to apply?\n"
                                 + "  )\n"
                                 + ") ELSE (\n"
                                 + "  ECHO !! Testing the configuration failed !!\n"
                                 + "  ECHO Please take a look into the report to identify the problems!\n"
                                 + "  ECHO.\n"
                                 + "  GOTO Finish\n"
                                 + ")\n"
                                 + "SET iSel=n\n"
                                 + "SET /p iSel=Please choose [Yes/No] and press Enter: \n"
                                 + "IF /i %iSel%==y GOTO Continue\n"
                                 + "IF /i %iSel%==j GOTO Continue\n"
                                 + "IF /i %iSel%==ja GOTO Continue\n"
                                 + "IF /i %iSel%==yes GOTO Continue\n"
                                 + "SET iSel=\n"
                                 + "GOTO :EOF\n"
                                 + "\n"
                                 + ":Continue\n"
                                 + "SET iSel=\n"
                                 + "ECHO.\n"
                                 + "ECHO Please wait while applying the specified configuration ...\n"
                                 + "ECHO.\n"
                                 + "\"" + this._ToolFile + "\" " + strHlpParam + "set " + strParam + "\n"
                                 + "ECHO.\n"
                                 + "\n"
                                 + "IF ERRORLEVEL 3 (\n"
                                 + " ECHO !! Applying the configuration failed !!\n"
                                 + " ECHO Please take a look into the report to identify the problems!\n"
                                 + " GOTO Finish\n"
                                 + ")\n"
                                 + "IF ERRORLEVEL 2 (\n"
                                 + " ECHO !! Applying the configuration failed with error: \"The command or parameters are invalid.\" !!\n"
                                 + " GOTO Finish\n"
                                 + ")\n"
                                 + "IF ERRORLEVEL 1 (\n"
                                 + " ECHO !! Applying the configuration was successful but reports warnings/errors !!\n"
                                 + " GOTO Finish\n"
                                 + ")\n"
                                 + "IF ERRORLEVEL 0 (\n"
                                 + "  ECHO Applying the configuration was successful.\n"
                                 + ") ELSE (\n"
                                 + " ECHO !! Applying the configuration failed !!\n"
                                 + " ECHO Please take a look into the report to identify the problems!\n"
                                 + ")\n"
                                 + "\n"
                                 + ":Finish\n"
                                 + "ECHO.\n"
                                 + "Pause\n";
                    }
                    else
                    {
                        // The non-interactive script launches the tool with set through start,
                        // with the module directory as working directory, and does not wait for
                        // its result.
                        strCmd = "@Echo off\n"
                                 + "start \"\" /D \"" + this._PathModule + "\" \"" + this._ToolFile + "\" " 
                                 + strHlpParam + "set " + strParam + "\n";
                    }

                    File.WriteAllText(strFile, strCmd);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Frees a native list through the library, which resets its pointer and size.
        /// </summary>
        public void ClearDynDataList(ref PD_SimpleDataList src)
        {
            SPClearDynDataList(ref src);
        }

        public int CreateDynDataList(ref PD_SimpleDataList data, ulong qEl, PD_SimpleDataList.ElementTyp tEl, ref int iErr)
        {
            // The element type is passed to the native side as its int value.
            return SPCreateDynDataList(ref data, qEl, (int)tEl, ref iErr);
        }

        /// <summary>
        /// Marks only the grid whose ID matches as the primary desktop display, then validates the
        /// layout again. A negative id or an empty list returns 0 and changes nothing. An id that
        /// matches no grid clears the mark on all of them.
        /// </summary>
        public int SetNewPrimaryDesktopDisplay(int id)
        {
            if (id < 0 || this._lGridConfig.Count <= 0)
            {
                return 0;
            }

            foreach (GridConfig gc in this._lGridConfig)
            {
                gc.IsPrimaryDesktopDisplay = gc.ID == id;
            }
            return this.ValidateDesktopConfig();
        }

        /// <summary>
        /// The result code 1 means valid. Any other code clears IsValidDesktopConfig, which also
        /// refreshes the status text.
        /// </summary>
        public int ValidateDesktopConfig()
        {
            int iErr = -1;
            int iRet = this.ValidateDesktopConfig(this._lGridConfig, ref iErr);
            this.IsValidDesktopConfig = iRet == 1;
            return iRet;
        }

        /// <summary>
        /// Copies each grid's desktop definition into a native list and lets the library validate
        /// it. Adjusted positions are copied back into the grids. It returns 0 for an empty list,
        /// the creation result when creation fails, and otherwise the validation result.
        /// </summary>
        public int ValidateDesktopConfig(IList<GridConfig> dst, ref int iErr)
        {
            int q = dst.Count;
            if (q <= 0)
            {
                return 0;
            }

            int i;
            int iRet = 0;
            IntPtr ptr;
            PD_SimpleDesktopDisplayDef def;
            PD_SimpleDataList dataList = default(PD_SimpleDataList);

            // create native list with desktop display definitions
            iRet = SPCreateDynDataList(ref dataList, (ulong)q, (int)PD_SimpleDataList.ElementTyp.SimpleDesktopDisplayDef, ref iErr);
            // When creation fails, nothing was allocated, so the method returns without calling
            // SPClearDynDataList.
            if (iRet != 1)
            {
                return iRet;
            }

            ptr = dataList._ListPtr;
            // The elements are contiguous structs. Each one is read, filled by the grid at the
            // same index, written back, and the pointer is advanced by the marshalled struct size.
            // Passing false to StructureToPtr stops the previous contents being freed.
            for (i = 0; i < q; i++)
            {
                def = Marshal.PtrToStructure<PD_SimpleDesktopDisplayDef>(ptr);
                dst[i].Get(ref def);
                Marshal.StructureToPtr<PD_SimpleDesktopDisplayDef>(def, ptr, false);
                ptr += Marshal.SizeOf<PD_SimpleDesktopDisplayDef>();
            }

            // validate and take over the adjusted positions
            iRet = SPValidate(ref dataList, ref iErr);
            // Positions are taken over only when validation succeeds and the native list still has
            // one element per grid, so indices keep pairing elements with grids.
            if (iRet == 1 && q == (int)dataList._ListSz)
            {
                ptr = dataList._ListPtr;
                for (i = 0; i < q; i++)
                {
                    def = Marshal.PtrToStructure<PD_SimpleDesktopDisplayDef>(ptr);
                    dst[i].Set(ref def, true);
                    ptr += Marshal.SizeOf<PD_SimpleDesktopDisplayDef>();
                }
            }

            // The native list is released after both a successful and a failed validation.
            SPClearDynDataList(ref dataList);
            return iRet;
        }

        /// <summary>
        /// True when either executable was found; PreferedTool may still be empty if only ToolFile2
        /// exists and desktop config is off.
        /// </summary>
        public bool ToolExist
        {
            get
            {
                return !string.IsNullOrEmpty(this._ToolFile) || !string.IsNullOrEmpty(this._ToolFile2);
            }
        }

        public string ToolFile
        {
            get
            {
                return this._ToolFile;
            }
            set
            {
                if (this._ToolFile != value)
                {
                    this._ToolFile = value;
                    this.OnPropertyChanged("ToolFile");
                    this.OnPropertyChanged("ToolExist");
                }
            }
        }

        public string ToolFile2
        {
            get
            {
                return this._ToolFile2;
            }
            set
            {
                if (this._ToolFile2 != value)
                {
                    this._ToolFile2 = value;
                    this.OnPropertyChanged("ToolFile2");
                    this.OnPropertyChanged("ToolExist");
                }
            }
        }

        /// <summary>
        /// ToolFile2 is used only with desktop config on and when that file exists; otherwise
        /// ToolFile is used, even if it is empty.
        /// </summary>
        public string PreferedTool
        {
            get
            {
                if (this.IsDesktopConfig && !string.IsNullOrEmpty(this._ToolFile2))
                {
                    return this._ToolFile2;
                }
                return this._ToolFile;
            }
        }

        /// <summary>
        /// Parses an optional 0x-prefixed hex string. Lowercasing first makes 0X work too. For
        /// example, "0x1A2B" becomes 1a2b and parses to 6699. Null, empty or invalid input returns
        /// false with 0.
        /// </summary>
        protected bool GetAsHex(out uint dst, string src)
        {
            if (!string.IsNullOrEmpty(src))
            {
                src = src.ToLower(CultureInfo.InvariantCulture);
                if (uint.TryParse(src.StartsWith("0x") ? src.Substring(2) : src, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out dst))
                {
                    return true;
                }
            }

            dst = 0;
            return false;
        }

        /// <summary>
        /// Runs a tool with a parameter string and waits for it to end. It returns true whenever
        /// the process started, together with its exit code and its whole stdout as one string. A
        /// missing tool or any exception, such as a declined elevation prompt, gives false, exit
        /// code -1 and empty output.
        /// </summary>
        protected bool ExecTool(out int iExitCode, out string strOut, string tool, string param)
        {
            if (!string.IsNullOrEmpty(tool))
            {
                Process proc = null;
                try
                {
                    string strTmp = null;
                    proc = new Process();

                    if (this._UseAsAdmin)
                    {
                        // run elevated, output is redirected into the temp file
                        proc.StartInfo.FileName = "cmd";
                        // Elevated runs go through cmd /C because output cannot be redirected with
                        // shell execute. The extra outer quotes keep the quoted tool path and the
                        // redirect target intact when cmd strips the first and last quote.
                        proc.StartInfo.Arguments = "/C \"\"" + tool + "\" " + param + " > \"" + this._TempFile + "\" \"";
                        proc.StartInfo.WorkingDirectory = this._PathModule;
                        proc.StartInfo.CreateNoWindow = true;
                        // Shell execute is needed for the runas verb, which requests elevation.
                        proc.StartInfo.UseShellExecute = true;
                        proc.StartInfo.Verb = "runas";
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                    else
                    {
                        proc.StartInfo.Arguments = param;
                        proc.StartInfo.FileName = tool;
                        proc.StartInfo.WorkingDirectory = this._PathModule;
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.UseShellExecute = false;
                        proc.StartInfo.RedirectStandardOutput = true;
                        // Lines are concatenated without separators and empty lines are dropped,
                        // so the XML reply arrives as one string. When the tool prints nothing,
                        // the output stays null.
                        proc.OutputDataReceived += (sender, e) =>
                        {
                            if (!string.IsNullOrEmpty(e.Data))
                            {
                                strTmp += e.Data;
                            }
                        };
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }

                    if (proc.Start())
                    {
                        if (!this._UseAsAdmin)
                        {
                            proc.BeginOutputReadLine();
                        }
                        // The parameterless WaitForExit also waits for the asynchronous output to
                        // finish, so strTmp is complete after it.
                        proc.WaitForExit();

                        if (this._UseAsAdmin)
                        {
                            strOut = File.ReadAllText(this._TempFile);
                            // Removing CRLF pairs makes the file output match the joined lines of
                            // the redirected path.
                            strOut = strOut.Replace("\r\n", "");
                        }
                        else
                        {
                            strOut = strTmp;
                        }
                        iExitCode = proc.ExitCode;
                        return true;
                    }
                }
                catch
                {
                }
                finally
                {
                    proc?.Dispose();
                }
            }

            iExitCode = -1;
            strOut = string.Empty;
            return false;
        }

        /// <summary>
        /// Turns the tool's reply into the status markup. The command line comes first, followed by
        /// the operation name. Exit codes 0 to 2 go through the XML result report; any other code,
        /// including -1, goes through the error-reply path.
        /// </summary>
        protected void ParseOpResponseRTF(string strOp, ref string strParam, ref string strRes, int iExitCode)
        {
            string strInfo = string.Format(strParam + "<LineBreak/><LineBreak/>Operation " + _FmtRTF_Highlighted, strOp.ToUpper());

            // A code in range with no output shows just the exit code, styled as an error.
            if (iExitCode >= 0 && iExitCode <= 2)
            {
                if (string.IsNullOrEmpty(strRes))
                {
                    strInfo += string.Format(" finished with exit code: " + _FmtRTF_Error + "<LineBreak/>", iExitCode);
                }
                else
                {
                    try
                    {
                        int iPos, iGrid;
                        XmlNode xnRoot;
                        GridConfig gc;
                        string strTmp;
                        string strPrefix = null;
                        uint uFlags, uErrors, uWarnings;
                        XmlNodeList xnlFlags, xnlSub, xnlApps;
                        int l = this._lGridConfig.Count;
                        XmlDocument doc = new XmlDocument();

                        // skip leading text prior the xml response
                        iPos = strRes.IndexOf("<?");
                        // The XML starts at its declaration. Any text printed before it is kept as
                        // a prefix and shown after the outcome line. A reply without a declaration
                        // falls into the catch.
                        if (iPos < 0)
                        {
                            throw new Exception();
                        }
                        if (iPos > 0)
                        {
                            strPrefix = "<LineBreak/>" + strRes.Substring(0, iPos) + "<LineBreak/>";
                            doc.LoadXml(strRes.Substring(iPos));
                        }
                        else
                        {
                            doc.LoadXml(strRes);
                        }

                        xnRoot = doc.DocumentElement;
                        if (xnRoot == null)
                        {
                            throw new Exception();
                        }

                        // An error root shows its text, even when the exit code is in the success
                        // range.
                        if (xnRoot.Name == "error")
                        {
                            strInfo += string.Format(" finished with Error: " + _FmtRTF_Error + "<LineBreak/>", xnRoot.InnerText);
                        }
                        else
                        {
                            // Success needs a valid attribute that parses to exactly 1. A missing
                            // or other value produces the detailed per-grid and common issue
                            // report.
                            strTmp = xnRoot.Attributes.GetNamedItem("valid")?.InnerText?.ToLower(CultureInfo.InvariantCulture);
                            if (string.IsNullOrEmpty(strTmp) || !int.TryParse(strTmp, NumberStyles.Integer, CultureInfo.InvariantCulture, out iPos) || iPos != 1)
                            {
                                strInfo += string.Format(" has " + _FmtRTF_Error + ".<LineBreak/>", "failed");
                                if (!string.IsNullOrEmpty(strPrefix))
                                {
                                    strInfo += strPrefix;
                                }

                                // issues per grid
                                iGrid = 0;
                                foreach (XmlNode xnGrid in xnRoot.SelectNodes("grids/grid"))
                                {
                                    uErrors = 0;
                                    uWarnings = 0;
                                    // Grid nodes are matched to GridConfigList by position. Extra
                                    // nodes get no GridConfig and are labelled by their 1-based
                                    // number.
                                    gc = iGrid < l ? this._lGridConfig[iGrid] : null;
                                    iGrid++;

                                    // The heading uses the grid's BaseDesc when set, with IDDesc
                                    // in parentheses. Without a BaseDesc, IDDesc is used alone, or
                                    // the grid number when no GridConfig matched.
                                    strTmp = gc != null ? gc.BaseDesc : string.Empty;
                                    if (string.IsNullOrEmpty(strTmp))
                                    {
                                        if (gc == null)
                                        {
                                            strInfo += string.Format("<LineBreak/>Known issues for display/mosaic {0}:<LineBreak/>", iGrid);
                                        }
                                        else
                                        {
                                            strInfo += "<LineBreak/>Known issues for " + gc.IDDesc + ":<LineBreak/>";
                                        }
                                    }
                                    else
                                    {
                                        strInfo += "<LineBreak/>Known issues for \"<Bold>" + strTmp + "</Bold>\" (" + gc.IDDesc + ")<LineBreak/>";
                                    }

                                    foreach (XmlNode xnGridFlags in xnGrid.SelectNodes("gridstatus/gridflags"))
                                    {
                                        xnlFlags = xnGridFlags.SelectNodes("errorflags");
                                        if (xnlFlags != null && xnlFlags.Count > 0)
                                        {
                                            foreach (XmlNode xnFlags in xnlFlags)
                                            {
                                                // A flags attribute that is missing or invalid
                                                // parses to 0, and that node then adds nothing.
                                                // Listed flag names are shown with underscores
                                                // replaced by spaces.
                                                this.GetAsHex(out uFlags, xnFlags.Attributes.GetNamedItem("flags")?.InnerText);
                                                if (uFlags != 0)
                                                {
                                                    uErrors |= uFlags;
                                                    if (xnFlags.HasChildNodes)
                                                    {
                                                        foreach (XmlNode xnFlag in xnFlags.SelectNodes("flag"))
                                                        {
                                                            strTmp = xnFlag?.InnerText;
                                                            if (!string.IsNullOrEmpty(strTmp))
                                                            {
                                                                strInfo += string.Format("   Error: " + _FmtRTF_Error + "<LineBreak/>", strTmp.Replace('_', ' '));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        xnlFlags = xnGridFlags.SelectNodes("warningflags");
                                        if (xnlFlags != null && xnlFlags.Count > 0)
                                        {
                                            foreach (XmlNode xnFlags in xnlFlags)
                                            {
                                                this.GetAsHex(out uFlags, xnFlags.Attributes.GetNamedItem("flags")?.InnerText);
                                                if (uFlags != 0)
                                                {
                                                    uWarnings |= uFlags;
                                                    if (xnFlags.HasChildNodes)
                                                    {
                                                        foreach (XmlNode xnFlag in xnFlags.SelectNodes("flag"))
                                                        {
                                                            strTmp = xnFlag?.InnerText;
                                                            if (!string.IsNullOrEmpty(strTmp))
                                                            {
                                                                strInfo += string.Format("   Warning: " + _FmtRTF_Warning + "<LineBreak/>", strTmp.Replace('_', ' '));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // uErrors accumulates the bits of all errorflags nodes of the
                                    // grid. The display mode hint appears when bit 0x80 is set in
                                    // any of them and the grid node carries a displaymodelist.
                                    if ((uErrors & 0x80) != 0 && xnGrid.SelectSingleNode("displaymodelist") != null)
                                    {
                                        strInfo += "   Please control the used display mode!<LineBreak/>";
                                    }
                                    // A grid whose flags are all zero, or that has none, is
                                    // reported as having no problems.
                                    if (uErrors == 0 && uWarnings == 0)
                                    {
                                        strInfo += "   No problems or warnings<LineBreak/>";
                                    }
                                }

                                // common issues
                                xnlFlags = xnRoot.SelectNodes("grids/globalstatus/globalflags");
                                if (xnlFlags != null && xnlFlags.Count > 0)
                                {
                                    strInfo += "<LineBreak/>Known common issues:<LineBreak/>";
                                    foreach (XmlNode xnGlobal in xnlFlags)
                                    {
                                        xnlSub = xnGlobal.SelectNodes("errorflags");
                                        if (xnlSub != null && xnlSub.Count > 0)
                                        {
                                            foreach (XmlNode xnFlags in xnlSub)
                                            {
                                                this.GetAsHex(out uFlags, xnFlags.Attributes.GetNamedItem("flags")?.InnerText);
                                                if (uFlags != 0 && xnFlags.HasChildNodes)
                                                {
                                                    foreach (XmlNode xnFlag in xnFlags.SelectNodes("flag"))
                                                    {
                                                        strTmp = xnFlag?.InnerText;
                                                        if (!string.IsNullOrEmpty(strTmp))
                                                        {
                                                            strInfo += string.Format("   Error: " + _FmtRTF_Error + "<LineBreak/>", strTmp.Replace('_', ' '));
                                                            // This error name is followed by the names of the
                                                            // applications listed under appspreventingmosaic.
                                                            if (strTmp == "CLOSE_APPS_PREVENTING_MOSAIC")
                                                            {
                                                                xnlApps = xnRoot.SelectNodes("grids/appspreventingmosaic/app");
                                                                if (xnlApps != null && xnlApps.Count > 0)
                                                                {
                                                                    foreach (XmlNode xnApp in xnlApps)
                                                                    {
                                                                        strTmp = xnApp.Attributes.GetNamedItem("name")?.InnerText;
                                                                        if (!string.IsNullOrEmpty(strTmp))
                                                                        {
                                                                            strInfo += "      App: \"" + strTmp + "\"<LineBreak/>";
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        xnlSub = xnGlobal.SelectNodes("warningflags");
                                        if (xnlSub != null && xnlSub.Count > 0)
                                        {
                                            foreach (XmlNode xnFlags in xnlSub)
                                            {
                                                this.GetAsHex(out uFlags, xnFlags.Attributes.GetNamedItem("flags")?.InnerText);
                                                if (uFlags != 0 && xnFlags.HasChildNodes)
                                                {
                                                    foreach (XmlNode xnFlag in xnFlags.SelectNodes("flag"))
                                                    {
                                                        strTmp = xnFlag?.InnerText;
                                                        if (!string.IsNullOrEmpty(strTmp))
                                                        {
                                                            strInfo += string.Format("   Warning: " + _FmtRTF_Warning + "<LineBreak/>", strTmp.Replace('_', ' '));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // On success, only the prefix text and any Info entries are added
                                // after the outcome line.
                                strInfo += string.Format(" was " + _FmtRTF_Success + "<LineBreak/>", "successful");
                                if (!string.IsNullOrEmpty(strPrefix))
                                {
                                    strInfo += strPrefix;
                                }
                            }

                            // additional infos
                            xnlFlags = xnRoot.SelectNodes("Info/info");
                            // Info entries with an infoString attribute are added after both the
                            // success and the failure reports.
                            if (xnlFlags != null && xnlFlags.Count > 0)
                            {
                                foreach (XmlNode xnInfo in xnlFlags)
                                {
                                    strTmp = xnInfo.Attributes.GetNamedItem("infoString")?.InnerText;
                                    if (!string.IsNullOrEmpty(strTmp))
                                    {
                                        strInfo += "Info: " + strTmp + "<LineBreak/>";
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any parse failure in the success range is reported as an apparent
                        // success with a parse error. Text built before the exception stays in
                        // place.
                        strInfo += string.Format(" seems to be " + _FmtRTF_Success + "<LineBreak/>", "successful");
                        strInfo += string.Format("Error: " + _FmtRTF_Error + ".<LineBreak/>", "Could not parse operation result");
                    }
                }
            }
            else
            {
                // Out-of-range codes expect an error root. Output without a declaration, or a
                // different root, falls into the catch, and code 2 is never seen there.
                string strErr, strPrefix;
                string strMsg = string.Empty;
                try
                {
                    int iPos;
                    XmlNode xnRoot;
                    XmlDocument doc = new XmlDocument();

                    strInfo += string.Format(" has " + _FmtRTF_Error + ".<LineBreak/>", "failed");

                    // skip leading text prior the xml response
                    iPos = strRes.IndexOf("<?");
                    if (iPos < 0)
                    {
                        throw new Exception();
                    }
                    if (iPos > 0)
                    {
                        strPrefix = "<LineBreak/>" + strRes.Substring(0, iPos) + "<LineBreak/>";
                        doc.LoadXml(strRes.Substring(iPos));
                    }
                    else
                    {
                        strPrefix = null;
                        doc.LoadXml(strRes);
                    }
                    if (!string.IsNullOrEmpty(strPrefix))
                    {
                        strInfo += strPrefix;
                    }

                    xnRoot = doc.DocumentElement;
                    if (xnRoot == null || xnRoot.Name != "error")
                    {
                        throw new Exception();
                    }

                    strErr = xnRoot.InnerText;
                    if (!string.IsNullOrEmpty(strErr))
                    {
                        // Text with a colon after its first character is split: the part up to and
                        // including the colon stays plain, and the rest is shown as the error. For
                        // example, "Set: BAD_MODE" gives "Set:" followed by " BAD MODE" in error
                        // style.
                        iPos = strErr.IndexOf(':');
                        if (iPos > 0)
                        {
                            iPos++;
                            strMsg = strErr.Substring(0, iPos);
                            strMsg += string.Format(" " + _FmtRTF_Error + "<LineBreak/>", strErr.Substring(iPos).Replace('_', ' '));
                        }
                        else
                        {
                            // Errors that mention a registry value get a hint to enable the As
                            // Admin option.
                            if (strErr.IndexOf("registry value", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                strPrefix = " (try option \"As Admin\")";
                            }
                            else
                            {
                                strPrefix = string.Empty;
                            }
                            strMsg = string.Format("failed with error: " + _FmtRTF_Error + strPrefix + "<LineBreak/>", strErr.Replace('_', ' '));
                        }
                    }
                    else
                    {
                        // Empty error text shows _LastExitCode, which OnCmd_Operation set from the
                        // same run.
                        strMsg = string.Format("unknown error (" + _FmtRTF_Error + ")<LineBreak/>", this._LastExitCode);
                    }
                }
                catch
                {
                    if (iExitCode == 2)
                    {
                        strMsg = string.Format("<LineBreak/>Error: " + _FmtRTF_Error + "<LineBreak/>", "command or parameters are invalid");
                    }
                    else
                    {
                        strMsg = string.Format("<LineBreak/>unknown error (" + _FmtRTF_Error + ")<LineBreak/>", this._LastExitCode);
                    }
                }
                strInfo += strMsg;
            }

            this.InfoStr = strInfo;
        }

        /// <summary>
        /// These are string.Format templates: {0} is the inserted text and the doubled braces
        /// become single braces in the output. Callers concatenate them into larger format strings
        /// before formatting, as in "Error: " + _FmtRTF_Error + ".&lt;LineBreak/&gt;".
        /// </summary>
        private static readonly string _FmtRTF_Error = "<Span Foreground=\"{{StaticResource brush_text_Error}}\" FontWeight=\"Bold\">{0}</Span>";
        private static readonly string _FmtRTF_Warning = "<Span Foreground=\"{{StaticResource brush_text_Warning}}\" FontWeight=\"Bold\">{0}</Span>";
        private static readonly string _FmtRTF_Success = "<Span Foreground=\"{{StaticResource brush_text_Success}}\" FontWeight=\"Bold\">{0}</Span>";
        private static readonly string _FmtRTF_Highlighted = "<Span Foreground=\"{{StaticResource brush_text_Highlighted}}\">{0}</Span>";
        #region C-Tool-Lib DllImport

        /// <summary>
        /// Name of the native library that provides list allocation and desktop layout validation.
        /// </summary>
        public const string _DllName = "LORRINEX_DesktopConfigDLL64.dll";

        /******************************************************/
        /* returns list with dynamic data to NULL and size 0. */
        /******************************************************/
        [DllImport(_DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void SPClearDynDataList([In, Out] ref PD_SimpleDataList src);

        /**********************************************************/
        /* to create a data list with dynamic data for given size */
        /**********************************************************/
        [DllImport(_DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int SPCreateDynDataList([In, Out] ref PD_SimpleDataList data, [In, MarshalAs(UnmanagedType.U8)] UInt64 qEl, [In, MarshalAs(UnmanagedType.I4)] int tEl, [In, Out] ref int err);

        /***************************************/
        /* set configuration and test settings */
        /***************************************/
        [DllImport(_DllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int SPValidate([In, Out] ref PD_SimpleDataList dst, [In, Out] ref int err);
        #endregion

        private string _PathModule = string.Empty;
        private string _DefaultIniFile = string.Empty;

        private bool _IsInit;
        private bool _IsGridConfigListReady;
        /// <summary>
        /// Starts as true until the constructor's role check runs.
        /// </summary>
        private bool _IsUser = true;
        private bool _UseForceChange;
        private bool _UseAsAdmin;
        private bool _IsManualBatch;

        private bool _IsDesktopConfig;
        private bool _IsValidDesktopConfig;

        private ObservableCollection<GPUInfo> _lGPUInfo = new ObservableCollection<GPUInfo>();

        private ObservableCollection<GPUDisplayInfo> _lGPUDisplayInfo = new ObservableCollection<GPUDisplayInfo>();
        
        private string _InfoStr = string.Empty;

        private readonly ObservableCollection<GridConfig> _lGridConfig = new ObservableCollection<GridConfig>();
        /// <summary>
        /// -1 means no grid is selected.
        /// </summary>
        private int _iCurrGridConfig = -1;
        /// <summary>
        /// Display selection mode is the default, matching the fallback used when loading settings.
        /// </summary>
        private bool _IsDisplaySelMode = true;
        private bool _IsAutoConfigOnNew = true;

        private string _ToolFile = string.Empty;
        private string _ToolFile2 = string.Empty;
        private string _TempFile = string.Empty;

        /// <summary>
        /// -1 until the first tool run; CheckIsInit reports it as an unknown error.
        /// </summary>
        private int _LastExitCode = -1;
        private string _LastResponse = string.Empty;
        private readonly DelegateCommand_OneParam<string> _Cmd_Operation;

        /// <summary>
        /// Last ID handed out by GetNextID; the first ID given is 1.
        /// </summary>
        private int _iLastID;
    }
}
