/*
 * Lets the user pick a tag template and barcode format, shows a live preview of the chosen tags,
 * and prints them. The constructor copies the config's current choices into the two combo boxes
 * and then builds the first preview. Each later combo change writes the selection back into the
 * shared config and rebuilds the preview through ProductTagPrintDocument. Printing builds a new
 * document from the same tags and config and closes the dialog with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JewelleryManager.Domain.Entities;
using JewelleryManager.UI.Printing;
using Serilog;

namespace JewelleryManager.UI.Views.Tags
{
    /// <summary>
    /// A preview and configuration dialog for printing product tags.
    /// </summary>
    public partial class TagPrintPreviewDialog : Window
    {
        private readonly List<ProductTag> _tags;
        /// <summary>
        /// This is the caller's own instance when one was passed, so the choices made here stay
        /// visible to the caller afterwards.
        /// </summary>
        private readonly TagPrintConfig _config;
        /// <summary>
        /// Stays false while the combos are being set up, so the SelectionChanged events they raise
        /// do not rebuild the preview early.
        /// </summary>
        private bool _isInitialized = false;

        public TagPrintPreviewDialog(IEnumerable<ProductTag> tags, TagPrintConfig config)
        {
            InitializeComponent();
            // A null sequence becomes an empty list. The list is a copy of the caller's sequence.
            _tags = tags?.ToList() ?? new List<ProductTag>();
            _config = config ?? new TagPrintConfig();

            // For example, a count of 1 gives "1 Tag Selected" and 3 gives "3 Tags Selected".
            TxtTagCount.Text = $"{_tags.Count} Tag{(_tags.Count == 1 ? "" : "s")} Selected";

            // Select matching initial template in combo
            foreach (ComboBoxItem item in CmbTemplate.Items)
            {
                // Compares with the item's Tag string, ignoring case. If no item matches, the
                // combo keeps its existing selection.
                if (item.Tag is string tag && tag.Equals(_config.Template, System.StringComparison.OrdinalIgnoreCase))
                {
                    item.IsSelected = true;
                    break;
                }
            }

            // Select matching barcode type in combo
            foreach (ComboBoxItem item in CmbBarcode.Items)
            {
                if (item.Tag is string tag && tag.Equals(_config.BarcodeFormat, System.StringComparison.OrdinalIgnoreCase))
                {
                    item.IsSelected = true;
                    break;
                }
            }

            _isInitialized = true;

            // Generate the flow document preview
            RefreshPreview();
        }

        private void RefreshPreview()
        {
            // Returns early for any combo event raised before the constructor finishes.
            if (!_isInitialized || _tags == null || _config == null) return;

            try
            {
                // Collect user selections
                if (CmbTemplate?.SelectedItem is ComboBoxItem templateItem && templateItem.Tag is string templateName)
                {
                    _config.Template = templateName;

                    // Ensure dimensions match template presets if the user has selected a native thermal template
                    if (templateName == "Thermal50x15")
                    {
                        _config.WidthMm = 50;
                        _config.HeightMm = 15;
                    }
                    else if (templateName == "Thermal60x15")
                    {
                        _config.WidthMm = 60;
                        _config.HeightMm = 15;
                    }
                    else if (templateName == "Thermal70x14")
                    {
                        _config.WidthMm = 70;
                        _config.HeightMm = 14;
                    }
                }

                if (CmbBarcode?.SelectedItem is ComboBoxItem barcodeItem && barcodeItem.Tag is string formatName)
                {
                    _config.BarcodeFormat = formatName;
                }

                // Build a FlowDocument
                var doc = ProductTagPrintDocument.CreateTagDocument(_tags, _config);

                // Assign to document viewer
                FlowViewer.Document = doc;
            }
            catch (System.Exception ex)
            {
                // The viewer is assigned last, so on failure it keeps the previous preview.
                Log.Error(ex, "Error generating product tag print preview");
                MessageBox.Show("Could not generate tag preview: " + ex.Message, "Preview Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OnTemplateChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshPreview();
        }

        private void OnBarcodeFormatChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshPreview();
        }

        private void OnPrintClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                var printDlg = new PrintDialog();
                if (printDlg.ShowDialog() == true)
                {
                    // Generate the tag document for printing
                    var printDoc = ProductTagPrintDocument.CreateTagDocument(_tags, _config);
                    var paginator = ((System.Windows.Documents.IDocumentPaginatorSource)printDoc).DocumentPaginator;

                    // Send it to print dialog printer
                    printDlg.PrintDocument(paginator, "Jewellery Product Tags");

                    // Reached only after PrintDocument returns. A cancelled print dialog leaves
                    // this window open.
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to print product tags");
                MessageBox.Show("Failed to print tags: " + ex.Message, "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            // Closes with a false result, which ShowDialog returns to the caller.
            this.DialogResult = false;
            this.Close();
        }
    }
}
