/*
 * Dialog that imports product tags from a CSV file. The user can save a sample template or pick a
 * file, which is parsed into a preview grid with total, valid and error counts. Importing saves
 * the valid rows' tags in one batch. If requested, it then writes one opening-stock ledger entry
 * per metal and purity, summing gross weight, and offers a print preview using the tag print
 * settings. _currentResult carries the parse from browsing to importing, and the dialog result is
 * true after an import and false on cancel.
 */
using System;
using System.Linq;
using System.Windows;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Services;
using JewelleryManager.UI.ViewModels.Tags;
using JewelleryManager.UI.Printing;

namespace JewelleryManager.UI.Views.Tags;

/// <summary>
/// Interaction logic for ProductImportDialog.xaml
/// </summary>
public partial class ProductImportDialog : Window
{
    /// <summary>
    /// Parser for chosen files; it is created here rather than passed in through the constructor
    /// like the repositories.
    /// </summary>
    private readonly ProductImportService _importService = new();
    private readonly IProductTagRepository _productTagRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// Latest parse result; null until a file parses successfully, then replaced by each later
    /// successful parse.
    /// </summary>
    private ProductImportResult? _currentResult;

    public ProductImportDialog(
        IProductTagRepository productTagRepository,
        IStockLedgerRepository stockLedgerRepository,
        ISettingsRepository settingsRepository)
    {
        InitializeComponent();
        _productTagRepository = productTagRepository;
        _stockLedgerRepository = stockLedgerRepository;
        _settingsRepository = settingsRepository;
    }

    private void OnDownloadTemplateClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "CSV File (*.csv)|*.csv",
                FileName = "Jewellery_Product_Import_Template.csv",
                Title = "Save Product Catalog Sample CSV Template"
            };

            if (dlg.ShowDialog() == true)
            {
                // The template is generated and written only after the user confirms a path, and
                // WriteAllText overwrites any existing file there.
                var template = ProductImportService.GenerateSampleCsvTemplate();
                System.IO.File.WriteAllText(dlg.FileName, template);
                MessageBox.Show($"Sample CSV template saved successfully to:\n{dlg.FileName}", "Template Downloaded", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to save template: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnBrowseFileClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
                Title = "Select Product Catalog CSV File"
            };

            if (dlg.ShowDialog() == true)
            {
                TxtFilePath.Text = dlg.FileName;
                string fileContent = System.IO.File.ReadAllText(dlg.FileName);
                // The whole file is read and parsed in one pass; a read or parse exception goes to
                // the catch and leaves the grid and counts as they were.
                _currentResult = _importService.ParseCsv(fileContent);

                GridPreview.ItemsSource = _currentResult.Rows;
                GridPreview.Visibility = Visibility.Visible;
                PnlEmptyState.Visibility = Visibility.Collapsed;

                PnlStats.Visibility = Visibility.Visible;
                TxtTotalRows.Text = $"Total: {_currentResult.TotalRows}";
                TxtValidRows.Text = $"✓ Valid: {_currentResult.ValidCount}";
                TxtErrorRows.Text = $"❌ Errors: {_currentResult.ErrorCount}";

                // Import needs at least one valid row, e.g. a file of 10 rows that all have errors
                // leaves the button disabled.
                BtnExecuteImport.IsEnabled = _currentResult.ValidCount > 0;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to read file: {ex.Message}", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void OnExecuteImportClicked(object sender, RoutedEventArgs e)
    {
        // Does nothing until a file with at least one valid row has been parsed.
        if (_currentResult == null || _currentResult.ValidCount == 0)
            return;

        // Rows with errors are dropped here, so only valid rows' tags are saved, stocked and
        // offered for printing.
        var validTags = _currentResult.Rows
            .Where(r => r.IsValid)
            .Select(r => r.Tag)
            .ToList();
        // Becomes true once the batch insert returns, and the catch block reads it to decide
        // whether a retry is allowed.
        bool tagsSaved = false;

        try
        {
            // Disabled across the awaits so a second click cannot start another import while this
            // one runs.
            BtnExecuteImport.IsEnabled = false;

            // 1. Insert the valid tags in one batch
            int importedCount = await _productTagRepository.CreateBatchAsync(validTags);
            tagsSaved = true;

            // 2. If user checked "Update Stock", add opening stock ledger entries
            if (ChkUpdateStock.IsChecked == true)
            {
                // Group by Metal and Purity to batch ledger transactions
                var weightGroups = validTags.GroupBy(t => new { t.Metal, t.Purity });

                foreach (var group in weightGroups)
                {
                    // Two tags that share metal and purity, with gross weights 5.0 and 3.5,
                    // produce a single entry with WeightIn 8.5.
                    decimal totalGrossWeight = group.Sum(t => t.GrossWeight);
                    // Groups whose total is zero or negative get no ledger entry.
                    if (totalGrossWeight <= 0) continue;

                    var ledger = new StockLedger
                    {
                        TransactionDate = DateTime.Today,
                        Metal = group.Key.Metal,
                        Purity = group.Key.Purity,
                        WeightIn = totalGrossWeight,
                        WeightOut = 0m,
                        TransactionType = TransactionType.OpeningStock,
                        Remarks = $"Opening stock from product catalog import ({group.Count()} items)"
                    };

                    // Each entry is written separately after the tag batch; if one fails, the tags
                    // and earlier entries are already saved, so import is not offered again.
                    await _stockLedgerRepository.CreateAsync(ledger);
                }
            }

            // 3. Offer to print tags!
            var result = MessageBox.Show(
                $"Successfully imported {importedCount} jewellery product tags into inventory!\n\n" +
                $"Would you like to preview and print barcode tags for these items now?",
                "Import Completed",
                MessageBoxButton.YesNo,
                MessageBoxImage.Information);

            if (result == MessageBoxResult.Yes)
            {
                // Print settings are loaded only when the user chooses to print.
                var printConfig = await TagPrintConfig.LoadFromSettingsAsync(_settingsRepository);
                // The preview receives the same tag list that was just saved, and it is owned by
                // this dialog while shown.
                var previewDlg = new TagPrintPreviewDialog(validTags, printConfig)
                {
                    Owner = this
                };
                previewDlg.ShowDialog();
            }

            // Reaches here only after the tags and any ledger entries are saved, and reports true
            // to the caller that opened the dialog.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Failed to import products: {ex.Message}", "Import Error", MessageBoxButton.OK, MessageBoxImage.Error);
            // Re-enabled so the user can retry an error, unless the tags are already saved and a
            // retry would insert them twice.
            BtnExecuteImport.IsEnabled = !tagsSaved;
        }
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        // Reports false to the caller; an import finished earlier in this dialog is not undone.
        DialogResult = false;
        Close();
    }
}
