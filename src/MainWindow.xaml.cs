/*
 * Code-behind of the main window: one view model is created, set as DataContext and driven by
 * click handlers that mostly just forward to its methods. The constructor fills the grid-size
 * combo box from the display count and keeps the inline info text in step with the view model's
 * InfoStr. Actions on one grid use the list box's selected GridConfig and do nothing when none is
 * selected. The file handlers pass a path on only when the dialog returns true.
 */
namespace ConfigureMosaic
{
    using ConfigureMosaicHlp;
    using ConfigureMosaicVM;
    using Microsoft.Win32;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;

    public partial class MainWindow : Window
    {
        private readonly ViewModel _ViewModel = new ViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _ViewModel;

            // every rows x cols with 2 up to all displays
            int q = _ViewModel.GPUDisplayInfoQ;
            // With three displays this adds 1x2, 1x3, 2x1 and 3x1 in that order, because the inner
            // loop stops once r*c passes q; with fewer than two displays nothing is added.
            for (int r = 1; r <= q; r++)
                for (int c = 1; r * c <= q; c++)
                    if (r * c >= 2)
                        cmbGridSize.Items.Add(new GridSizeComboBoxElement(r, c));

            // Only InfoStr changes rebuild the text; the direct call next shows the value set
            // while the view model was built, before this handler was attached.
            _ViewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "InfoStr") ShowInfo(); };
            ShowInfo();
            // the settings that the last Apply saved, with the window's position
            Loaded += (s, e) => _ViewModel.SerializeFromFileXml(null, true);
        }

        private GridConfig CurrGrid
        {
            get { return lstGrids.SelectedItem as GridConfig; }
        }

        /// <summary>
        /// InfoStr is inline XAML; text that does not parse is shown as it is.
        /// </summary>
        private void ShowInfo()
        {
            txtInfo.Inlines.Clear();
            try
            {
                // The wrapper declares the WPF presentation namespace, so tags in InfoStr such as
                // Span, Bold and LineBreak become inline elements; the cast assumes the parsed
                // root is that Span.
                txtInfo.Inlines.Add((Span)XamlReader.Parse("<Span xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">"
                    + _ViewModel.InfoStr + "</Span>"));
            }
            catch
            {
                txtInfo.Inlines.Add(_ViewModel.InfoStr);
            }
        }

        private void OnAddDisplay(object sender, RoutedEventArgs e) { _ViewModel.AddGridConfig(false); }
        private void OnAddMosaic(object sender, RoutedEventArgs e) { _ViewModel.AddGridConfig(true); }
        private void OnDelete(object sender, RoutedEventArgs e) { _ViewModel.DeleteCurrGridConfig(); }
        private void OnUp(object sender, RoutedEventArgs e) { _ViewModel.MoveCurrGridConfig(true); }
        private void OnDown(object sender, RoutedEventArgs e) { _ViewModel.MoveCurrGridConfig(false); }
        private void OnValidateDesktop(object sender, RoutedEventArgs e) { _ViewModel.ValidateDesktopConfig(); }

        private void OnPrimary(object sender, RoutedEventArgs e)
        {
            if (CurrGrid != null)
                _ViewModel.SetNewPrimaryDesktopDisplay(CurrGrid.ID);
        }

        private void OnGridSize(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with no selected item, and this
            // check turns that second call into a no-op.
            GridSizeComboBoxElement size = cmbGridSize.SelectedItem as GridSizeComboBoxElement;
            if (size == null || CurrGrid == null)
                return;
            CurrGrid.Cmd_ChangedGridSize.Execute(size);
            // cleared, so the same size can be chosen again for another grid
            cmbGridSize.SelectedIndex = -1;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog { Filter = "Settings (*.xml)|*.xml" };
            if (dlg.ShowDialog(this) == true)
                _ViewModel.SerializeToFileXml(dlg.FileName);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Settings (*.xml)|*.xml" };
            if (dlg.ShowDialog(this) == true)
                _ViewModel.SerializeFromFileXml(dlg.FileName);
        }

        private void OnBatchFile(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog { Filter = "Batch file (*.bat)|*.bat" };
            if (dlg.ShowDialog(this) == true)
                _ViewModel.CreateBatchFile(dlg.FileName);
        }
    }
}
