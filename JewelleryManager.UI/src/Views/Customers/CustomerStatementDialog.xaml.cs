/*
 * Shows one customer's statement of account for a picked date range and lets the user refresh it,
 * record a payment, print it or export it to CSV. The constructor sets the range to the current
 * financial year and starts the first load. Each date change or refresh starts another load. The
 * latest completed load is kept in _currentStatement, which the payment, print and export handlers
 * read. Loads may overlap, so a version counter lets only the newest one update the screen.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JewelleryManager.Domain.Models;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Interfaces;
using Serilog;
using System.Windows.Media;
using JewelleryManager.UI.Printing;
using Microsoft.Win32;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;

namespace JewelleryManager.UI.Views.Customers;

public partial class CustomerStatementDialog : Window
{
    private readonly long _customerId;
    private readonly IStatementValidationService _statementService;
    private readonly ICustomerRepository _customerRepository;
    private readonly IPaymentRepository _paymentRepository;
    private readonly ISettingsRepository _settingsRepository;
    private CustomerStatement? _currentStatement;
    private bool _isInitialized;
    /// <summary>Counts the loads started, so that only the latest one shows its statement.</summary>
    private int _loadVersion;

    public CustomerStatementDialog(
        long customerId,
        IStatementValidationService statementService,
        ICustomerRepository customerRepository,
        IPaymentRepository paymentRepository,
        ISettingsRepository settingsRepository)
    {
        InitializeComponent();
        _customerId = customerId;
        _statementService = statementService;
        _customerRepository = customerRepository;
        _paymentRepository = paymentRepository;
        _settingsRepository = settingsRepository;

        // The financial year starts on April 1. In January to March it began in the previous
        // calendar year, so a February day gives April 1 of last year, and a May day gives April 1
        // of this year.
        DateTime now = DateTime.Today;
        DateTime fy = now.Month >= 4 ? new DateTime(now.Year, 4, 1) : new DateTime(now.Year - 1, 4, 1);
        DpFromDate.SelectedDate = fy;
        DpToDate.SelectedDate = now;

        // Any load started before this flag is set returns at once, so date-change handlers raised
        // while the pickers are being set start no load. The one load then starts on the next
        // line.
        _isInitialized = true;
        _ = LoadStatementAsync();
    }

    /// <summary>
    /// Loads and shows the statement for the picked range. Several calls can overlap, because each
    /// date change starts one; only the latest one started sets what is shown.
    /// </summary>
    private async Task LoadStatementAsync()
    {
        if (!_isInitialized) return;

        try
        {
            // An empty picker falls back to the last 30 days ending today.
            DateTime fromDate = DpFromDate.SelectedDate ?? DateTime.Today.AddDays(-30);
            DateTime toDate = DpToDate.SelectedDate ?? DateTime.Today;

            // The counter is taken before the await. Any load started while this one waits raises
            // it, and that makes the check after the await fail.
            int version = ++_loadVersion;
            CustomerStatement statement = await _statementService
                .GenerateCustomerStatementAsync(_customerId, fromDate, toDate);
            // A load that has been overtaken drops its result, so an older, slower query cannot
            // overwrite a newer one.
            if (version != _loadVersion) return;

            _currentStatement = statement;

            // Header
            TxtCustomerName.Text = statement.Customer.Name;
            TxtCustomerCode.Text = $"({statement.Customer.CustomerCode})";
            TxtCustomerContact.Text = $"Mobile: {statement.Customer.Mobile} | City: {statement.Customer.City ?? "N/A"} | Address: {statement.Customer.Address ?? "N/A"}";

            TxtOpeningBalance.Text = $"₹{statement.OpeningBalance:N2}";
            TxtTotalDebits.Text = $"₹{statement.TotalDebits:N2}";
            TxtTotalCredits.Text = $"₹{statement.TotalCredits:N2}";

            decimal closing = statement.ClosingBalance;
            // Zero or positive means money is owed, and negative means the customer has paid
            // ahead. For example, -1500 shows as "₹1,500.00 (Advance)" and 0 shows as "₹0.00
            // (Due)".
            TxtClosingBalance.Text = closing >= 0 ? $"₹{closing:N2} (Due)" : $"₹{Math.Abs(closing):N2} (Advance)";
            // Only a strictly positive balance gets the gold brush, so a zero balance is green
            // even though it is labelled Due.
            TxtClosingBalance.Foreground = closing > 0
                ? (Brush)FindResource("App.Brush.AccentGold")
                : Brushes.LightGreen;

            // Validation Banner
            StatementValidationResult validation = statement.ValidationResult;
            if (validation.IsValid)
            {
                PnlValidationBanner.Background = new SolidColorBrush(Color.FromRgb(19, 46, 39)); // Forest Green
                PnlValidationBanner.BorderBrush = new SolidColorBrush(Color.FromRgb(5, 150, 105));
                IcoValidation.Kind = MaterialDesignThemes.Wpf.PackIconKind.ShieldCheck;
                IcoValidation.Foreground = Brushes.MediumSeaGreen;
                TxtValidationTitle.Text = validation.ValidationStatusText;
                TxtValidationTitle.Foreground = new SolidColorBrush(Color.FromRgb(52, 211, 153));
                // The details restate the check the statement passed: opening plus debits minus
                // credits equals closing, followed by the invoice counts.
                TxtValidationDetails.Text = $"Audit checksum matches: Opening (₹{statement.OpeningBalance:N2}) + Debits (₹{statement.TotalDebits:N2}) - Credits (₹{statement.TotalCredits:N2}) == Closing (₹{statement.ClosingBalance:N2}) | Invoices: {validation.TotalInvoicesCount} ({validation.SettledInvoicesCount} settled, {validation.PendingInvoicesCount} pending)";
            }
            else
            {
                PnlValidationBanner.Background = new SolidColorBrush(Color.FromRgb(69, 26, 26)); // Dark Red
                PnlValidationBanner.BorderBrush = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                IcoValidation.Kind = MaterialDesignThemes.Wpf.PackIconKind.ShieldAlert;
                IcoValidation.Foreground = Brushes.Tomato;
                TxtValidationTitle.Text = validation.ValidationStatusText;
                TxtValidationTitle.Foreground = new SolidColorBrush(Color.FromRgb(248, 113, 113));
                // A failed statement lists each discrepancy, separated by "; ".
                TxtValidationDetails.Text = string.Join("; ", validation.Discrepancies);
            }

            // The ledger grid binds the statement's entries directly, with the opening balance
            // already applied to the running balances the service computed.
            GridLedger.ItemsSource = statement.Entries;
        }
        catch (Exception ex)
        {
            // Errors are caught before the version check can run, so even a load that was already
            // overtaken shows its error box.
            Log.Error(ex, "Failed to load customer statement");
            MessageBox.Show($"Error generating customer statement: {ex.Message}", "Statement Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Both pickers share this handler. A quick filter sets two dates, so it raises two loads; the
    /// first one uses a half-updated range and is overtaken by the second.
    /// </summary>
    private void OnDateRangeChanged(object sender, SelectionChangedEventArgs e)
    {
        _ = LoadStatementAsync();
    }

    private void OnRefreshClicked(object sender, RoutedEventArgs e)
    {
        _ = LoadStatementAsync();
    }

    /// <summary>
    /// Each quick filter below sets the from date first and then the to date, so the second change
    /// starts the load that wins.
    /// </summary>
    private void OnFilterToday(object sender, RoutedEventArgs e)
    {
        DpFromDate.SelectedDate = DateTime.Today;
        DpToDate.SelectedDate = DateTime.Today;
    }

    private void OnFilterThisMonth(object sender, RoutedEventArgs e)
    {
        DateTime now = DateTime.Today;
        DpFromDate.SelectedDate = new DateTime(now.Year, now.Month, 1);
        DpToDate.SelectedDate = now;
    }

    private void OnFilterLast30Days(object sender, RoutedEventArgs e)
    {
        DpFromDate.SelectedDate = DateTime.Today.AddDays(-30);
        DpToDate.SelectedDate = DateTime.Today;
    }

    private void OnFilterCurrentFy(object sender, RoutedEventArgs e)
    {
        DateTime now = DateTime.Today;
        DateTime fy = now.Month >= 4 ? new DateTime(now.Year, 4, 1) : new DateTime(now.Year - 1, 4, 1);
        DpFromDate.SelectedDate = fy;
        DpToDate.SelectedDate = now;
    }

    private async void OnRecordPaymentClicked(object sender, RoutedEventArgs e)
    {
        // A due amount is passed on only when the customer owes money. A zero or advance balance
        // passes null.
        decimal? due = _currentStatement != null && _currentStatement.ClosingBalance > 0 ? _currentStatement.ClosingBalance : null;
        var dlg = new Views.Payments.RecordPaymentDialog(
            _customerRepository,
            _paymentRepository,
            _statementService,
            _settingsRepository,
            _customerId,
            due,
            "CustomerReceipt",
            0L,
            null)
        {
            Owner = this
        };

        // The dialog is modal. Only a confirmed payment reloads, and the reload is awaited so the
        // screen shows the new balance.
        bool? result = dlg.ShowDialog();
        if (result == true)
        {
            await LoadStatementAsync();
        }
    }

    private async void OnPrintStatementClicked(object sender, RoutedEventArgs e)
    {
        // Nothing can be printed until at least one load has succeeded.
        if (_currentStatement == null) return;

        try
        {
            // Settings that are missing fall back to placeholder shop details. The GSTIN has no
            // fallback and is passed through as null.
            string shopName = await _settingsRepository.GetValueAsync("BusinessName") ?? "Sample Gold House";
            string shopAddress = await _settingsRepository.GetValueAsync("BusinessAddress") ?? "12 Market Street, Sample Town";
            string shopPhone = await _settingsRepository.GetValueAsync("BusinessMobile") ?? "+00 00000 00000";
            string? shopGst = await _settingsRepository.GetValueAsync("BusinessGSTIN");

            // _currentStatement is read again after the settings awaits, so a load that finishes
            // meanwhile is the one printed.
            FlowDocument doc = StatementPrintDocument.CreateCustomerStatementDocument(
                _currentStatement, shopName, shopAddress, shopPhone, shopGst);

            var printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                // PrintDocument needs a DocumentPaginator, which a FlowDocument exposes only
                // through IDocumentPaginatorSource. The job name includes the customer's name.
                printDialog.PrintDocument(((IDocumentPaginatorSource)doc).DocumentPaginator, $"Statement - {_currentStatement.Customer.Name}");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to print customer statement");
            MessageBox.Show($"Failed to print statement: {ex.Message}", "Print Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnExportCsvClicked(object sender, RoutedEventArgs e)
    {
        // The guard also blocks export when the statement has no entries, even though it would
        // still have an opening row.
        if (_currentStatement == null || _currentStatement.Entries.Count == 0)
        {
            MessageBox.Show("No statement entries available to export.", "Export Notice", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // The suggested name joins the customer code and today's date in the form
            // Statement_<code>_yyyyMMdd.csv.
            var saveDialog = new SaveFileDialog
            {
                Filter = "CSV Spreadsheet (*.csv)|*.csv",
                FileName = $"Statement_{_currentStatement.Customer.CustomerCode}_{DateTime.Today:yyyyMMdd}.csv"
            };

            if (saveDialog.ShowDialog() == true)
            {
                var sb = new System.Text.StringBuilder();
                // These four summary lines come before the table and use N2 formatting, so their
                // amounts may contain group separators.
                sb.AppendLine($"Statement of Account - {_currentStatement.Customer.Name} ({_currentStatement.Customer.CustomerCode})");
                sb.AppendLine($"Period: {_currentStatement.FromDate:dd/MM/yyyy} to {_currentStatement.ToDate:dd/MM/yyyy}");
                sb.AppendLine($"Opening Balance: ₹{_currentStatement.OpeningBalance:N2}");
                sb.AppendLine($"Total Debits: ₹{_currentStatement.TotalDebits:N2}, Total Credits: ₹{_currentStatement.TotalCredits:N2}, Closing Balance: ₹{_currentStatement.ClosingBalance:N2}");
                sb.AppendLine();
                sb.AppendLine("Date,Reference,Particulars,Debit,Credit,Running Balance,Mode,Status,Notes");
                
                // The opening balance is written as a made-up first row with zero debit and
                // credit, so the running-balance column starts from it.
                sb.AppendLine($"{_currentStatement.FromDate:dd/MM/yyyy},OP-BAL,Opening Balance b/f,0.00,0.00,{_currentStatement.OpeningBalance:F2},-,Opening,-");
                
                foreach (var entry in _currentStatement.Entries)
                {
                    // Commas in free text are replaced with spaces because fields are not quoted,
                    // and a comma would split the row into extra columns.
                    string particulars = (entry.Particulars ?? "").Replace(",", " ");
                    string notes = (entry.Notes ?? "").Replace(",", " ");
                    // Row amounts use F2, which has no group separators. So 1500 is written as
                    // "1500.00", not "1,500.00", which would break the columns.
                    sb.AppendLine($"{entry.Date:dd/MM/yyyy},{entry.ReferenceNumber},{particulars},{entry.DebitAmount:F2},{entry.CreditAmount:F2},{entry.RunningBalance:F2},{entry.PaymentMode ?? "-"},{entry.Status},{notes}");
                }

                // Encoding.UTF8 writes a byte-order mark first, so the ₹ sign is stored as UTF-8
                // and marked as such.
                System.IO.File.WriteAllText(saveDialog.FileName, sb.ToString(), System.Text.Encoding.UTF8);
                MessageBox.Show($"Statement exported successfully to:\n{saveDialog.FileName}", "Export Completed", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to export statement CSV");
            MessageBox.Show($"Failed to export CSV: {ex.Message}", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnCloseClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
