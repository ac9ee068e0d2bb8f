/*
 * Shows a loaded FlowDocument in a viewer with stepped zoom and prints it on request. LoadDocument
 * must run first, and until it does printing does nothing. For printing, the document's page size
 * is switched to the printer's printable area and then put back, so the preview keeps its layout.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace JewelleryManager.UI.Views.Printing
{
    public partial class PrintPreviewWindow : Window
    {
        /// <summary>
        /// Null until LoadDocument runs, which is why Print_Click checks it first.
        /// </summary>
        private FlowDocument _document;
        private string _documentTitle = "Document";
        /// <summary>
        /// Zoom in percent, shared by the three zoom handlers and the label. LoadDocument does not
        /// reset it.
        /// </summary>
        private double _currentZoom = 100;

        public PrintPreviewWindow()
        {
            InitializeComponent();
        }

        public void LoadDocument(FlowDocument document, string title)
        {
            _document = document;
            _documentTitle = title;
            DocumentTitleText.Text = title;
            DocViewer.Document = document;

            UpdateZoomDisplay();
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Starting at 100 in steps of 15, the values run 115, 130 and so on up to 190 and then
            // 205. At 205 this check stops any further step.
            if (_currentZoom < 200)
            {
                _currentZoom += 15;
                DocViewer.Zoom = _currentZoom;
                UpdateZoomDisplay();
            }
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Going down from 100, the steps are 85, 70, 55 and 40, and then this check blocks any
            // further step.
            if (_currentZoom > 50)
            {
                _currentZoom -= 15;
                DocViewer.Zoom = _currentZoom;
                UpdateZoomDisplay();
            }
        }

        private void ZoomReset_Click(object sender, RoutedEventArgs e)
        {
            _currentZoom = 100;
            DocViewer.Zoom = _currentZoom;
            UpdateZoomDisplay();
        }

        private void UpdateZoomDisplay()
        {
            // Shown as a whole number, for example 115%.
            ZoomPercentText.Text = $"{(int)_currentZoom}%";
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (_document == null) return;

            try
            {
                var printDlg = new System.Windows.Controls.PrintDialog();
                // Cancelling the dialog leaves the document untouched and shows no message.
                if (printDlg.ShowDialog() == true)
                {
                    // Preserve original width/height
                    double origWidth = _document.PageWidth;
                    double origHeight = _document.PageHeight;

                    // Set print width/height
                    _document.PageWidth = printDlg.PrintableAreaWidth;
                    _document.PageHeight = printDlg.PrintableAreaHeight;

                    var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)_document).DocumentPaginator;
                    // The finally puts the size back even if PrintDocument throws. That exception
                    // then goes to the outer catch, which shows it instead of the success message.
                    try
                    {
                        printDlg.PrintDocument(paginator, _documentTitle);
                    }
                    finally
                    {
                        // Restore original document size, also when printing fails
                        _document.PageWidth = origWidth;
                        _document.PageHeight = origHeight;
                    }

                    MessageBox.Show("Document sent to printer successfully.", "Print Completed", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Printing error: " + ex.Message, "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
