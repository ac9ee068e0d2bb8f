/*
 * Records a payment received from a customer and can print a receipt for it. On opening, it loads
 * customers and a voucher number in the background, and it prefills the customer, amount and notes
 * when they are given. Choosing a customer fetches a statement and shows its closing balance as
 * the due. Saving checks the inputs, stores a payment with the given reference type and id, and
 * exposes it as CreatedPayment. Save and Print also prints a receipt before the dialog closes with
 * a true result.
 */
using System.Windows;
using System.Windows.Controls;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.UI.Views.Payments;

/// <summary>
/// Record Payment Dialog — Captures incoming payment receipts.
/// Shows the selected customer's outstanding due.
/// </summary>
public partial class RecordPaymentDialog : System.Windows.Window
{
    private readonly ICustomerRepository _customerRepository;
    private readonly IPaymentRepository _paymentRepository;
    private readonly JewelleryManager.Application.Interfaces.IStatementValidationService _statementService;
    private readonly ISettingsRepository _settingsRepository;
    /// <summary>
    /// Customer to preselect once the list loads; it is ignored when no loaded customer has this
    /// id.
    /// </summary>
    private readonly long? _initialCustomerId;
    private readonly decimal? _initialAmount;
    /// <summary>
    /// Stamped on the saved payment; a reference id of zero or less makes the payment refer to the
    /// customer's own id.
    /// </summary>
    private readonly string _initialRefType;
    private readonly long _initialRefId;

    /// <summary>
    /// Set only after a successful save, carrying the id the repository returned, so the caller can
    /// read it once the dialog closes.
    /// </summary>
    public Payment? CreatedPayment { get; private set; }

    /// <summary>Counts the customer selections, so that only the latest one shows its due.</summary>
    private int _dueVersion;

    public RecordPaymentDialog(
        ICustomerRepository customerRepository,
        IPaymentRepository paymentRepository,
        JewelleryManager.Application.Interfaces.IStatementValidationService statementService,
        ISettingsRepository settingsRepository,
        long? customerId = null,
        decimal? defaultAmount = null,
        string referenceType = "CustomerReceipt",
        long referenceId = 0,
        string? defaultNotes = null)
    {
        InitializeComponent();
        _customerRepository = customerRepository;
        _paymentRepository = paymentRepository;
        _statementService = statementService;
        _settingsRepository = settingsRepository;
        _initialCustomerId = customerId;
        _initialAmount = defaultAmount;
        _initialRefType = referenceType;
        _initialRefId = referenceId;

        // Populate UI choices
        CmbPaymentMode.ItemsSource = Enum.GetValues(typeof(PaymentMode)).Cast<PaymentMode>();
        CmbPaymentMode.SelectedItem = PaymentMode.Cash;
        DpPaymentDate.SelectedDate = DateTime.Today;
        
        if (!string.IsNullOrWhiteSpace(defaultNotes))
        {
            TxtNotes.Text = defaultNotes;
        }
        
        // A null, zero or negative default leaves the amount box empty; a default of 1500 shows as
        // 1500.00.
        if (defaultAmount.HasValue && defaultAmount.Value > 0)
        {
            TxtAmount.Text = defaultAmount.Value.ToString("0.00");
        }

        // Not awaited, so the constructor returns before the data arrives; InitializeDataAsync
        // catches and logs its own errors.
        _ = InitializeDataAsync();
    }

    private async Task InitializeDataAsync()
    {
        try
        {
            var customers = (await _customerRepository.GetAllAsync(false))
                .OrderBy(c => c.Name)
                .ToList();
            CmbCustomers.ItemsSource = customers;

            if (_initialCustomerId.HasValue)
            {
                var match = customers.FirstOrDefault(c => c.Id == _initialCustomerId.Value);
                if (match != null)
                {
                    CmbCustomers.SelectedItem = match;
                }
            }

            // Shown before saving; if the box is blank at save time, a fresh number is requested
            // then.
            TxtVoucherNumber.Text = await _paymentRepository.GetNextVoucherNumberAsync("REC");
        }
        catch (Exception ex)
        {
            // Only logged, so on failure the customer list or the voucher box simply stays empty.
            Serilog.Log.Error(ex, "Error initializing RecordPaymentDialog data");
        }
    }

    private async void OnCustomerSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Each selection change takes a new version, so a slower, older lookup that finishes late
        // is dropped. For example, picking A gives version 1 and picking B gives version 2; if A's
        // statement returns last, 1 ≠ 2 and the panel keeps B's due.
        int version = ++_dueVersion;
        if (CmbCustomers.SelectedItem is not Customer selected)
        {
            PnlCustomerDue.Visibility = Visibility.Collapsed;
            return;
        }

        try
        {
            // The due is the closing balance of a statement running from five years ago up to
            // today.
            var statement = await _statementService.GenerateCustomerStatementAsync(selected.Id, DateTime.Today.AddYears(-5), DateTime.Today);
            if (version != _dueVersion) return;
            PnlCustomerDue.Visibility = Visibility.Visible;
            TxtCustomerDue.Text = $"₹{statement.ClosingBalance:N2}";
            // A positive balance is shown in orange-red, and a zero or negative one in green.
            TxtCustomerDue.Foreground = statement.ClosingBalance > 0 
                ? System.Windows.Media.Brushes.OrangeRed 
                : System.Windows.Media.Brushes.LightGreen;
        }
        catch
        {
            // The panel is hidden on failure only when no newer selection has taken over since.
            if (version == _dueVersion) PnlCustomerDue.Visibility = Visibility.Collapsed;
        }
    }

    private async Task<bool> SavePaymentRecordAsync()
    {
        // The checks run in order (customer, amount, mode); the first one that fails shows its
        // message and stops the save.
        TxtErrorMessage.Visibility = Visibility.Collapsed;

        if (CmbCustomers.SelectedItem is not Customer customer)
        {
            ShowError("Please select a customer.");
            return false;
        }

        // Parsed with the current culture; blank, non-numeric, zero or negative input is rejected.
        if (!decimal.TryParse(TxtAmount.Text, out decimal amount) || amount <= 0)
        {
            ShowError("Please enter a valid payment amount greater than 0.");
            return false;
        }

        if (CmbPaymentMode.SelectedItem is not PaymentMode mode)
        {
            ShowError("Please select a payment mode.");
            return false;
        }

        // Both save buttons stay off while the payment is saved, so a second click cannot record it
        // twice; a failed save turns them back on.
        BtnSave.IsEnabled = BtnSaveAndPrint.IsEnabled = false;
        string voucherNo = TxtVoucherNumber.Text;
        if (string.IsNullOrWhiteSpace(voucherNo))
        {
            voucherNo = await _paymentRepository.GetNextVoucherNumberAsync("REC");
        }

        // When no date is picked, the current date and time are used instead.
        var payment = new Payment
        {
            TransactionRefType = _initialRefType,
            ReferenceId = _initialRefId > 0 ? _initialRefId : customer.Id,
            CustomerId = customer.Id,
            VoucherNumber = voucherNo,
            ReceivedFromOrPaidTo = customer.Name,
            PaymentMode = mode,
            Amount = amount,
            Notes = TxtNotes.Text?.Trim(),
            PaymentDate = DpPaymentDate.SelectedDate ?? DateTime.Now
        };

        try
        {
            // The id returned by the repository is written back, so CreatedPayment carries it to
            // the receipt and to the caller.
            payment.Id = await _paymentRepository.CreateAsync(payment);
            CreatedPayment = payment;
            return true;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Failed to save payment record");
            ShowError("Failed to save payment: " + ex.Message);
            BtnSave.IsEnabled = BtnSaveAndPrint.IsEnabled = true;
            return false;
        }
    }

    private void ShowError(string msg)
    {
        TxtErrorMessage.Text = msg;
        TxtErrorMessage.Visibility = Visibility.Visible;
    }

    private async void OnSaveClicked(object sender, RoutedEventArgs e)
    {
        if (await SavePaymentRecordAsync())
        {
            // A true result tells the caller that CreatedPayment holds the saved payment.
            DialogResult = true;
            Close();
        }
    }

    private async void OnSaveAndPrintClicked(object sender, RoutedEventArgs e)
    {
        // Printing starts only after a successful save; a print error is reported, but the dialog
        // still closes with success because the payment is already stored.
        if (await SavePaymentRecordAsync() && CreatedPayment != null)
        {
            try
            {
                var customer = (Customer)CmbCustomers.SelectedItem;
                // A fixed business name is used when the setting returns null.
                var bizName = await _settingsRepository.GetValueAsync("BusinessName") ?? "Sample Gold House";
                
                var doc = JewelleryManager.UI.Printing.StatementPrintDocument.CreatePaymentReceiptDocument(CreatedPayment, customer, bizName);
                var printDialog = new System.Windows.Controls.PrintDialog();
                // If the print dialog is cancelled, nothing is printed and no message is shown.
                if (printDialog.ShowDialog() == true)
                {
                    printDialog.PrintDocument(((System.Windows.Documents.IDocumentPaginatorSource)doc).DocumentPaginator, "Receipt - " + CreatedPayment.VoucherNumber);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error printing payment receipt");
                System.Windows.MessageBox.Show("Payment saved successfully, but printing encountered an issue: " + ex.Message, "Print Notice", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            
            DialogResult = true;
            Close();
        }
    }

    private void OnCancelClicked(object sender, RoutedEventArgs e)
    {
        // Cancelling leaves CreatedPayment null and reports a false dialog result.
        DialogResult = false;
        Close();
    }
}
