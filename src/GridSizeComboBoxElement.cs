namespace ConfigureMosaicHlp
{
    /// <summary>
    /// One rows x cols choice of the grid size combo box.
    /// </summary>
    public class GridSizeComboBoxElement
    {
        public int _qRow;
        public int _qCol;

        public GridSizeComboBoxElement(int qRow, int qCol)
        {
            _qRow = qRow;
            _qCol = qCol;
        }

        public override string ToString()
        {
            return string.Format("{0}x{1}", _qRow, _qCol);
        }
    }
}
