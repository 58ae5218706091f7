/*
 * Runs the view model against the configureMosaic tool in the test output folder. Each test writes
 * displays.txt there and builds a fresh ToolViewModel, which queries the tool at once. The tests
 * then check grid editing, display assignment, answer parsing, batch files and desktop layout
 * through public members. Helpers turn a grid into its tool command line and assign displays by
 * list index. All tests share the one displays.txt; xUnit runs the tests of one class one after
 * another, so each test sees the file it wrote.
 */
namespace ConfigureMosaic.Tests
{
    using ConfigureMosaicHlp;
    using ConfigureMosaicVM;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using Xunit;

    /// <summary>
    /// Reaches the view model's tool call and answer parsing, which the Test, Apply and Disable
    /// command runs once it has touched the window.
    /// </summary>
    public class ToolViewModel : ViewModel
    {
        /// <summary>
        /// A field rather than a property, so Run can pass it as the out argument of ExecTool; it
        /// holds the exit code of the last Run.
        /// </summary>
        public int LastExitCode;

        public string Run(string param)
        {
            string strRes;
            // ExecTool must report success; its output text and exit code then go through Parse,
            // so tests of Run and of Parse read InfoStr the same way.
            Assert.True(ExecTool(out LastExitCode, out strRes, PreferedTool, param));
            return Parse(param, strRes, LastExitCode);
        }

        public string Parse(string param, string strRes, int iExitCode)
        {
            // The operation name passed is always "test", whatever param holds; the result is read
            // back from InfoStr, which this call rewrites.
            ParseOpResponseRTF("test", ref param, ref strRes, iExitCode);
            return InfoStr;
        }
    }

    public class ViewModelTests
    {
        /// <summary>
        /// Three displays, two on the first GPU and one on the second; the tool numbers displays
        /// within each GPU, so Side panel is GPU 1, display 0, and only Right panel also offers
        /// 59.94 Hz.
        /// </summary>
        const string TwoGPUs = "gpu Board A\n"
                             + "display DP 1920x1080@60,3840x2160@30 Left panel\n"
                             + "display HDMI 1920x1080@60,1920x1080@59.94 Right panel\n"
                             + "gpu Board B\n"
                             + "display DVI 1920x1080@60 Side panel\n";

        static readonly string OutDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// Starts the view model over the given displays.txt, or without one.
        /// </summary>
        static ToolViewModel Start(string displays = TwoGPUs)
        {
            string file = Path.Combine(OutDir, "displays.txt");
            if (displays == null)
                File.Delete(file);
            else
                File.WriteAllText(file, displays);
            // Built only after the file is written, since the view model reads the tool's display
            // list while it is constructed, as J1 checks right after this returns.
            return new ToolViewModel();
        }

        static string CmdLn(GridConfig gc, bool bWithDisplaySel, bool bWithPos)
        {
            string s;
            Assert.True(gc.GetCmdLnStr(out s, bWithDisplaySel, bWithPos));
            return s;
        }

        static void Assign(GridConfig gc, params int[] idx)
        {
            // Values go to the cells from the first on, as indices into GPUDisplayInfoList where 0
            // is the Not selected placeholder; cells past the given values keep their display.
            for (int i = 0; i < idx.Length; i++)
                gc.DisplayAssignList[i].GPUDisplayIdx = idx[i];
        }

        [Fact]
        public void J1_Start_ListsGPUsAndDisplaysFromTheTool()
        {
            // The list starts with the placeholder, so GPUDisplayInfoQ counts only the three real
            // displays; ShortName numbers displays across GPUs, while DisplayPos keeps the GPU and
            // the index within it.
            ToolViewModel vm = Start();
            Assert.True(vm.IsInit);
            Assert.Contains("Initialized", vm.InfoStr);
            Assert.Equal(new[] { "Board A", "Board B" }, vm.GPUInfoList.Select(g => g.Name));
            Assert.Equal(new[] { "Not selected", "Display 1", "Display 2", "Display 3" }, vm.GPUDisplayInfoList.Select(d => d.ShortName));
            GPUDisplayInfo d3 = vm.GPUDisplayInfoList[3];
            Assert.Equal("Side panel", d3.Name);
            Assert.Equal("DVI", d3.StrType);
            Assert.Equal(1, d3.DisplayPos._iGPU);
            Assert.Equal(0, d3.DisplayPos._iDisplay);
            Assert.Equal(2, vm.GPUInfoList[0].ChildList.Count);
            Assert.Equal(3, vm.GPUDisplayInfoQ);
        }

        [Fact]
        public void J1_Start_WithoutDisplaysShowsTheToolsError()
        {
            // Without displays.txt the tool answers with an error element, so the view model stays
            // uninitialised and its list holds only the placeholder.
            ToolViewModel vm = Start(null);
            Assert.False(vm.IsInit);
            Assert.Contains("An unknown error occurs", vm.InfoStr);
            Assert.Equal("Not selected", Assert.Single(vm.GPUDisplayInfoList).Name);
        }

        [Fact]
        public void J2_Add_MosaicAndSingleDisplay()
        {
            ToolViewModel vm = Start();
            // A new mosaic defaults to 1x2 of 1920x1080 at 60 Hz in landscape, so the desktop is 2
            // x 1920 = 3840 wide and 1080 high; each added grid becomes the selection.
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            Assert.Equal(0, vm.CurrGridConfigSel);
            Assert.Equal("1x2 Mosaic  1920 x 1080, 60 Hz  Rotation: Landscape", gc.GridDesc);
            Assert.Equal(3840, gc.DesktopW);
            Assert.Equal(1080, gc.DesktopH);

            vm.AddGridConfig(false);
            Assert.Equal(1, vm.CurrGridConfigSel);
            Assert.StartsWith("Single Display", vm.GridConfigList[1].GridDesc);
            Assert.Single(vm.GridConfigList[1].DisplayAssignList);
        }

        [Fact]
        public void J3_Delete_TheSelectedLastGrid()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            vm.AddGridConfig(false);
            vm.AddGridConfig(true);
            GridConfig[] before = vm.GridConfigList.ToArray();
            // The selection was the last grid, index 2; the remaining grids keep their order and
            // the selection moves to the new last one.
            vm.DeleteCurrGridConfig();
            Assert.Equal(new[] { before[0], before[1] }, vm.GridConfigList);
            Assert.Equal(1, vm.CurrGridConfigSel);
        }

        [Fact]
        public void J4_Move_UpAndNotPastTheTop()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            vm.AddGridConfig(false);
            GridConfig[] before = vm.GridConfigList.ToArray();
            // Adding the second grid selected it, so moving up swaps the two; at index 0 a further
            // move up leaves the list as it is.
            vm.MoveCurrGridConfig(true);
            Assert.Equal(new[] { before[1], before[0] }, vm.GridConfigList);

            vm.CurrGridConfigSel = 0;
            vm.MoveCurrGridConfig(true);
            Assert.Equal(new[] { before[1], before[0] }, vm.GridConfigList);
        }

        [Fact]
        public void J5_Edit_SizeRotationAndOverlap()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            // Six cells laid out row by row, 192 apart across and 108 down, so the GUI grid is 3 x
            // 192 = 576 by 2 x 108 = 216.
            gc.Cmd_ChangedGridSize.Execute(new GridSizeComboBoxElement(2, 3));
            Assert.Equal("2x3 Mosaic", gc.BaseDesc);
            Assert.Equal(6, gc.DisplayQ);
            Assert.Equal(new[] { 0.0, 192, 384, 0, 192, 384 }, gc.DisplayAssignList.Select(a => a.GUIPosX));
            Assert.Equal(new[] { 0.0, 0, 0, 108, 108, 108 }, gc.DisplayAssignList.Select(a => a.GUIPosY));
            Assert.Equal(576, gc.GridTotalW);
            Assert.Equal(216, gc.GridTotalH);

            // At 90 degrees each display is 1080 wide and 1920 high: three columns give 3 x 1080
            // minus two 100-pixel overlaps, 3040, and two rows give 3840; the name replaces "2x3
            // Mosaic" in the description.
            gc.DisplayR = 90;
            gc.OverlapCol = 100;
            gc.Name = "Wall";
            Assert.Equal("Wall  1920 x 1080, 60 Hz  Rotation: Portrait", gc.GridDesc);
            Assert.Equal(1080 * 3 - 2 * 100, gc.DesktopW);
            Assert.Equal(1920 * 2, gc.DesktopH);
        }

        [Fact]
        public void J5_SameCellCount_KeepsTheCellsAndTheirDisplays()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            Assign(gc, 1, 2);
            GridDisplayAssign second = gc.DisplayAssignList[1];
            // Going from 1x2 to 2x1 keeps two cells, so the same cell objects and their displays
            // stay and only their positions change: the second cell moves below the first.
            gc.Cmd_ChangedGridSize.Execute(new GridSizeComboBoxElement(2, 1));
            Assert.Same(second, gc.DisplayAssignList[1]);
            Assert.Equal(0, second.GUIPosX);
            Assert.Equal(108, second.GUIPosY);
            Assert.True(gc.IsReady);
        }

        [Fact]
        public void J11_J12_GridXml_RoundTrip()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            gc.Cmd_ChangedGridSize.Execute(new GridSizeComboBoxElement(2, 1));
            gc.Name = "Left wall";
            gc.DisplayF = 59.94;
            Assign(gc, 2, 3);

            StringWriter sw = new StringWriter();
            XmlWriter xw = XmlWriter.Create(sw);
            // SerializeToXml takes the writer by ref; the text is then reloaded, so the new grid
            // with ID 7 reads from a parsed element.
            Assert.True(gc.SerializeToXml(ref xw));
            xw.Close();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sw.ToString());

            GridConfig loaded = new GridConfig(7, vm);
            Assert.True(loaded.SerializeFromXml(doc.DocumentElement));
            Assert.Equal(2, loaded.GridRows);
            Assert.Equal(1, loaded.GridCols);
            Assert.Equal("Left wall", loaded.Name);
            Assert.Equal(59.94, loaded.DisplayF);
            // Two rows of 1080 give 2160, and the assigned displays come back in
            // GPUDisplayIdxPrefered.
            Assert.Equal(2160, loaded.DesktopH);
            Assert.Equal(new[] { 2, 3 }, loaded.DisplayAssignList.Select(a => a.GPUDisplayIdxPrefered));

            // Without the qRows attribute reading fails and returns false.
            doc.DocumentElement.RemoveAttribute("qRows");
            Assert.False(new GridConfig(8, vm).SerializeFromXml(doc.DocumentElement));
        }

        [Fact]
        public void J6_DisplaySelection_ReadyWhenAllCellsHaveADisplay()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            // Only the first cell has a display, so neither the grid nor the view model is ready.
            Assign(gc, 3);
            Assert.False(gc.IsReady);
            Assert.False(vm.IsReady);

            Assign(gc, 3, 1);
            Assert.True(gc.IsReady);
            Assert.True(vm.IsReady);
            // List indices 3 and 1 become out=1,0 and out=0,0, GPU first and then index within the
            // GPU, and display 2 is the only one left unused.
            Assert.Equal(new[] { false, true, false }, vm.GPUDisplayInfoList.Skip(1).Select(d => d.IsUnused));
            Assert.EndsWith(" out=1,0 out=0,0", CmdLn(gc, true, false));

            // another cell count frees the displays
            gc.Cmd_ChangedGridSize.Execute(new GridSizeComboBoxElement(2, 2));
            // Going from two cells to four clears every cell, unlike a size change that keeps the
            // cell count.
            Assert.False(gc.IsReady);
            Assert.True(vm.GPUDisplayInfoList.All(d => d.IsUnused));
            Assert.All(gc.DisplayAssignList, a => Assert.Equal(0, a.GPUDisplayIdx));
        }

        [Fact]
        public void J6_ChangingACellsDisplay_FreesTheOldOne()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            Assign(gc, 1, 2);
            // Giving the first cell display 3 frees display 1, so only display 1 shows as unused.
            Assign(gc, 3);
            Assert.True(gc.IsReady);
            Assert.Equal(new[] { true, false, false }, vm.GPUDisplayInfoList.Skip(1).Select(d => d.IsUnused));

            // Index 0 is Not selected: the cell gives up display 3 and the grid is no longer
            // ready.
            Assign(gc, 0);
            Assert.False(gc.IsReady);
            Assert.True(vm.GPUDisplayInfoList[3].IsUnused);
        }

        [Fact]
        public void J7_AutomaticMode_GridsTakeTheDisplaysInOrder()
        {
            ToolViewModel vm = Start();
            // Switched before adding, so each grid takes the first free displays in list order:
            // the first mosaic gets 1 and 2, and the second finds only display 3 and stays
            // unready.
            vm.IsDisplaySelMode = false;
            vm.AddGridConfig(true);
            vm.AddGridConfig(true);
            GridConfig first = vm.GridConfigList[0], second = vm.GridConfigList[1];
            Assert.True(first.IsReady);
            Assert.False(second.IsReady);
            Assert.False(vm.IsReady);
            Assert.Equal(new[] { false, false, true }, vm.GPUDisplayInfoList.Skip(1).Select(d => d.IsUnused));
            // In this mode the command line names no displays, and the tool picks free ones
            // itself.
            Assert.DoesNotContain("out=", CmdLn(first, false, false));

            vm.CurrGridConfigSel = 0;
            // Deleting the first grid frees displays 1 and 2, which the second grid then takes,
            // leaving display 3 unused again.
            vm.DeleteCurrGridConfig();
            Assert.True(second.IsReady);
            Assert.True(vm.IsReady);
            Assert.Equal(new[] { false, false, true }, vm.GPUDisplayInfoList.Skip(1).Select(d => d.IsUnused));

            // back in display selection mode, cells take their preferred displays
            second.DisplayAssignList[0].GPUDisplayIdxPrefered = 3;
            second.DisplayAssignList[1].GPUDisplayIdxPrefered = 1;
            vm.IsDisplaySelMode = true;
            Assert.Equal(new[] { 3, 1 }, second.DisplayAssignList.Select(a => a.GPUDisplayIdx));
            Assert.True(second.IsReady);
            // The preferences 3 and 1 replace the automatic 1 and 2, so display 2 is now the
            // unused one.
            Assert.Equal(new[] { false, true, false }, vm.GPUDisplayInfoList.Skip(1).Select(d => d.IsUnused));
        }

        [Fact]
        public void J7_PreferredDisplayInUseElsewhere_IsNotTaken()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            vm.AddGridConfig(false);
            GridConfig mosaic = vm.GridConfigList[0], single = vm.GridConfigList[1];
            vm.IsDisplaySelMode = false;
            mosaic.DisplayAssignList[0].GPUDisplayIdxPrefered = 2;
            mosaic.DisplayAssignList[1].GPUDisplayIdxPrefered = 1;
            single.DisplayAssignList[0].GPUDisplayIdxPrefered = 2;
            // The mosaic, earlier in the list, claims displays 2 and 1 first, so the single grid's
            // preferred display 2 is taken and its cell stays Not selected.
            vm.IsDisplaySelMode = true;
            Assert.True(mosaic.IsReady);
            Assert.Equal(0, single.DisplayAssignList[0].GPUDisplayIdx);
            Assert.False(single.IsReady);
        }

        [Fact]
        public void J8_J9_ToolAnswers_Test()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            Assign(gc, 1, 2);
            // Displays 1 and 2 are both on GPU 0 and both offer 1920x1080 at 60 Hz, so the tool's
            // test passes with exit code 0.
            string grid = CmdLn(gc, true, false);

            Assert.Contains("was <Span Foreground=\"{StaticResource brush_text_Success}\" FontWeight=\"Bold\">successful</Span>", vm.Run("test " + grid));
            Assert.Equal(0, vm.LastExitCode);
            // A valid set adds the tool's info string, shown with an "Info:" prefix.
            Assert.Contains("Info: 1 grid(s) applied", vm.Run("set " + grid));

            gc.DisplayW = 1280;
            gc.DisplayH = 720;
            grid = CmdLn(gc, true, false);
            // 1280x720 is in no display's mode list, so the tool flags DISPLAY_MODE_NOT_SUPPORTED
            // as an error and the answer is invalid; the flag name is shown with spaces for
            // underscores.
            string info = vm.Run("test " + grid);
            Assert.Contains(">failed<", info);
            Assert.Contains("Known issues for \"<Bold>1x2 Mosaic</Bold>\" (Grid 1)", info);
            Assert.Contains("Error: <Span Foreground=\"{StaticResource brush_text_Error}\" FontWeight=\"Bold\">DISPLAY MODE NOT SUPPORTED</Span>", info);
            Assert.Contains("Please control the used display mode!", info);

            // forced, the mode problem is only a warning
            Assert.Contains(">successful<", vm.Run("--force test " + grid));
            // The forced answer is valid, yet the warning still makes the tool exit with 1 rather
            // than 0.
            Assert.Equal(1, vm.LastExitCode);

            // An unknown operation gets an error element and exit code 2, which the view model
            // reports as finished with Error.
            info = vm.Run("frobnicate " + grid);
            Assert.Equal(2, vm.LastExitCode);
            Assert.Contains("finished with Error", info);
            Assert.Contains("unknown operation", info);
        }

        [Fact]
        public void J8_ToolAnswers_DisplayTwiceAndForcedWarning()
        {
            ToolViewModel vm = Start();
            vm.AddGridConfig(true);
            GridConfig gc = vm.GridConfigList[0];
            // Putting both cells on display 1 sets the tool's global DISPLAY_USED_TWICE flag,
            // which makes the answer invalid even when forced, while the unsupported width becomes
            // only a warning.
            Assign(gc, 1, 1);
            gc.DisplayW = 1280;
            string info = vm.Run("--force test " + CmdLn(gc, true, false));
            Assert.Contains(">failed<", info);
            Assert.Contains("Warning: <Span Foreground=\"{StaticResource brush_text_Warning}\" FontWeight=\"Bold\">DISPLAY MODE NOT SUPPORTED</Span>", info);
            // With the mode flag only a warning, the mode hint is absent here, and the global flag
            // is listed under the common issues.
            Assert.DoesNotContain("Please control the used display mode!", info);
            Assert.Contains("Known common issues:<LineBreak/>   Error: <Span Foreground=\"{StaticResource brush_text_Error}\" FontWeight=\"Bold\">DISPLAY USED TWICE</Span>", info);
        }

        [Fact]
        public void J8_ParseAnswers_ErrorsAppsAndLeadingText()
        {
            ToolViewModel vm = Start();
            // These answers skip the tool and go straight to parsing; for an error element the
            // text after the colon is highlighted, with underscores turned into spaces.
            string info = vm.Parse("test", "<?xml version=\"1.0\"?><error>Cannot read displays.txt: not_found</error>", 3);
            Assert.Contains(">failed<", info);
            Assert.Contains("Cannot read displays.txt: <Span Foreground=\"{StaticResource brush_text_Error}\" FontWeight=\"Bold\"> not found</Span>", info);

            // This error with exit code 4 is shown as failed, together with a hint to try the As
            // Admin option.
            info = vm.Parse("test", "<?xml version=\"1.0\"?><error>registry value missing</error>", 4);
            Assert.Contains("failed with error: ", info);
            Assert.Contains(" (try option \"As Admin\")", info);

            info = vm.Parse("test", "no xml", 5);
            Assert.Contains("unknown error (", info);

            // A global error flag is listed together with each app named under
            // appspreventingmosaic.
            info = vm.Parse("test", "<?xml version=\"1.0\"?><set valid=\"0\"><grids><globalstatus><globalflags><errorflags flags=\"0x100\">"
                + "<flag>CLOSE_APPS_PREVENTING_MOSAIC</flag></errorflags></globalflags></globalstatus>"
                + "<appspreventingmosaic><app name=\"player.exe\"/></appspreventingmosaic></grids></set>", 1);
            Assert.Contains("CLOSE APPS PREVENTING MOSAIC", info);
            Assert.Contains("App: \"player.exe\"", info);

            // Text before the XML declaration is kept and shown after the result line.
            info = vm.Parse("test", "driver note<?xml version=\"1.0\"?><test valid=\"1\"/>", 0);
            Assert.Contains(">successful</Span><LineBreak/><LineBreak/>driver note<LineBreak/>", info);

            info = vm.Parse("test", "<?xml version=\"1.0\"?><test valid=", 0);
            Assert.Contains("Could not parse operation result", info);
        }

        [Fact]
        public void J13_BatchFile_PlainAndManual()
        {
            ToolViewModel vm = Start();
            string file = Path.Combine(OutDir, "apply.bat");
            File.Delete(file);
            vm.AddGridConfig(true);
            // A mosaic with no displays chosen makes batch creation fail before any file is
            // written.
            Assert.False(vm.CreateBatchFile(file));
            Assert.False(File.Exists(file));

            GridConfig gc = vm.GridConfigList[0];
            Assign(gc, 1, 2);
            vm.AddGridConfig(false);
            Assign(vm.GridConfigList[1], 3);
            vm.UseForceChange = true;
            // With both grids ready and forcing on, the file has two lines: echo off, then one
            // start command in OutDir that sets all grids joined by nextgrid.
            Assert.True(vm.CreateBatchFile(file));
            string grids = CmdLn(gc, true, false) + " nextgrid " + CmdLn(vm.GridConfigList[1], true, false);
            Assert.Equal("@Echo off\nstart \"\" /D \"" + OutDir + "\" \"" + vm.ToolFile + "\" --force set " + grids + "\n", File.ReadAllText(file));

            // A manual batch first runs the same grids as a test, asks for a choice with SET /p,
            // and also holds the set command.
            vm.IsManualBatch = true;
            Assert.True(vm.CreateBatchFile(file));
            string bat = File.ReadAllText(file);
            Assert.Contains("\"" + vm.ToolFile + "\" --force test " + grids + "\n", bat);
            Assert.Contains("SET /p iSel=", bat);
            Assert.Contains("\"" + vm.ToolFile + "\" --force set " + grids + "\n", bat);
        }

        /// <summary>
        /// Two 1x2 mosaics side by side, in automatic mode over four displays.
        /// </summary>
        static ToolViewModel TwoMosaics(int secondX, int secondY = 0)
        {
            // A second DVI display on the second GPU makes four, so in automatic mode each mosaic
            // gets two displays.
            ToolViewModel vm = Start(TwoGPUs + "display DVI 1920x1080@60 Right side panel\n");
            vm.IsDisplaySelMode = false;
            vm.AddGridConfig(true);
            vm.AddGridConfig(true);
            vm.GridConfigList[1].DesktopX = secondX;
            vm.GridConfigList[1].DesktopY = secondY;
            return vm;
        }

        [Fact]
        public void J14_DesktopConfig_PrimaryMovesTheLayout()
        {
            ToolViewModel vm = TwoMosaics(3840);
            GridConfig first = vm.GridConfigList[0], second = vm.GridConfigList[1];
            vm.IsDesktopConfig = true;
            Assert.False(vm.IsReady);

            // Making the second grid primary shifts the whole layout so the primary starts at 0,0:
            // the first grid moves from 0 to -3840 and the second from 3840 to 0.
            Assert.Equal(1, vm.SetNewPrimaryDesktopDisplay(second.ID));
            Assert.True(vm.IsValidDesktopConfig);
            Assert.True(vm.IsReady);
            Assert.True(second.IsPrimaryDesktopDisplay);
            Assert.Equal(new[] { -3840, 0, 0, 0 }, new[] { first.DesktopX, first.DesktopY, second.DesktopX, second.DesktopY });
            // With the desktop layout in use, the view model picks configureMosaic2.exe as its
            // tool.
            Assert.Equal("configureMosaic2.exe", Path.GetFileName(vm.PreferedTool));
            Assert.Contains(" gridPos=-3840,0", CmdLn(first, false, true));
            Assert.Contains(" gridPos=0,0", CmdLn(second, false, true));
            Assert.Contains(">successful<", vm.Run("test " + CmdLn(first, false, true) + " nextgrid " + CmdLn(second, false, true)));
        }

        [Theory]
        [InlineData(1000, 0, true)]     // overlapping
        [InlineData(5000, 0, true)]     // a gap between them
        [InlineData(3840, 0, false)]    // no primary
        public void J14_DesktopConfig_InvalidLayoutsStayAsTheyWere(int secondX, int secondY, bool bPrimary)
        {
            // The first mosaic spans x from 0 to 3840: a second one at 1000 overlaps it, one at
            // 5000 leaves a 1160-pixel gap, and one at 3840 only lacks a primary; each case makes
            // validation return a negative value and leaves the positions untouched.
            ToolViewModel vm = TwoMosaics(secondX, secondY);
            vm.IsDesktopConfig = true;
            GridConfig second = vm.GridConfigList[1];
            second.IsPrimaryDesktopDisplay = bPrimary;
            Assert.True(vm.ValidateDesktopConfig() < 0);
            Assert.False(vm.IsValidDesktopConfig);
            Assert.False(vm.IsReady);
            Assert.Equal(new[] { 0, 0, secondX, secondY }, new[] { vm.GridConfigList[0].DesktopX, vm.GridConfigList[0].DesktopY, second.DesktopX, second.DesktopY });
        }
    }
}
