/*
 * Drives the repair-job screen, which has a list mode showing jobs by status or date range and an
 * entry mode for a new job. The customer comes from the inherited search. Property-changed hooks
 * recompute the total and balance whenever a charge or the advance changes. Moving a job on reads,
 * modifies and saves the selected entity, and on delivery it also writes stock-ledger rows. The
 * same screen lists, creates and restores backups, reading the backup folder from settings on each
 * call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Services;
using System.Collections.ObjectModel;
// Inside this namespace the bare name Maintenance means the namespace, not the entity.
using MaintenanceJob = JewelleryManager.Domain.Entities.Maintenance;

namespace JewelleryManager.UI.ViewModels.Maintenance;

public partial class MaintenanceViewModel : CustomerSearchViewModel
{
    private readonly IMaintenanceRepository _maintenanceRepository;
    private readonly IStockLedgerRepository _stockLedgerRepository;
    private readonly BackupService _backupService;
    private readonly ISettingsRepository _settingsRepository;

    /// <summary>
    /// IsListMode and IsEntryMode are set as opposites, and only by NewJob and BackToList.
    /// </summary>
    [ObservableProperty] private bool _isListMode = true;
    [ObservableProperty] private bool _isEntryMode;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private ObservableCollection<MaintenanceJob> _jobs = [];
    [ObservableProperty] private MaintenanceJob? _selectedJob;
    /// <summary>
    /// Only LoadJobsAsync reads this filter; changing it does not reload the list by itself.
    /// </summary>
    [ObservableProperty] private MaintenanceStatus _filterStatus = MaintenanceStatus.Received;
    /// <summary>
    /// Used only by LoadJobsByDateAsync, which must be run to apply it. The default range is the
    /// last 30 days up to today.
    /// </summary>
    [ObservableProperty] private DateTime _filterFrom = DateTime.Today.AddDays(-30);
    [ObservableProperty] private DateTime _filterTo = DateTime.Today;
    /// <summary>
    /// Refreshed after every list load, whichever filter was used.
    /// </summary>
    [ObservableProperty] private int _readyForDeliveryCount;

    // Entry fields
    [ObservableProperty] private string _maintenanceNumber = string.Empty;
    [ObservableProperty] private string _jewelleryDescription = string.Empty;
    [ObservableProperty] private Metal _metal = Metal.Gold;
    [ObservableProperty] private MetalPurity _purity = MetalPurity.Gold22K;
    [ObservableProperty] private decimal _weight;
    [ObservableProperty] private string _problemDescription = string.Empty;
    [ObservableProperty] private string _workRequired = string.Empty;
    [ObservableProperty] private DateTime? _expectedDeliveryDate;
    [ObservableProperty] private decimal _labourCharge;
    [ObservableProperty] private decimal _otherCharges;
    /// <summary>
    /// TotalCharge and Balance are derived by Recalculate, so a value set on either directly is
    /// overwritten at the next change to labour, other charges or advance.
    /// </summary>
    [ObservableProperty] private decimal _totalCharge;
    [ObservableProperty] private decimal _advance;
    [ObservableProperty] private decimal _balance;

    /// <summary>
    /// Weight of metal added to or removed from the selected piece, recorded when it is delivered.
    /// </summary>
    [ObservableProperty] private decimal _materialAddedWeight;
    /// <summary>
    /// Not part of SaveJob; read only when MoveToNextStatus reaches Delivered.
    /// </summary>
    [ObservableProperty] private decimal _materialRemovedWeight;

    // Backups
    [ObservableProperty] private ObservableCollection<BackupInfo> _backups = [];
    [ObservableProperty] private BackupInfo? _selectedBackup;

    public IReadOnlyList<MaintenanceStatus> Statuses { get; } = Enum.GetValues<MaintenanceStatus>();
    public IReadOnlyList<Metal> Metals { get; } = [Metal.Gold, Metal.Silver];
    /// <summary>
    /// Recomputed from Metal on every read; OnMetalChanged raises its change notification because
    /// it has no backing field.
    /// </summary>
    public IReadOnlyList<MetalPurity> AvailablePurities => PurityHelper.GetPuritiesForMetal(Metal);

    public MaintenanceViewModel(
        IMaintenanceRepository maintenanceRepository,
        ICustomerRepository customerRepository,
        IStockLedgerRepository stockLedgerRepository,
        BackupService backupService,
        ISettingsRepository settingsRepository)
        : base(customerRepository)
    {
        _maintenanceRepository = maintenanceRepository;
        _stockLedgerRepository = stockLedgerRepository;
        _backupService = backupService;
        _settingsRepository = settingsRepository;
        // Both loads start without being awaited, so the constructor returns before any data
        // arrives. A failure ends up in StatusMessage through each method's own catch.
        _ = LoadJobsAsync();
        _ = LoadBackupsAsync();
    }

    partial void OnMetalChanged(Metal value)
    {
        OnPropertyChanged(nameof(AvailablePurities));
        // Resets purity to a default for the new metal, so the picker never keeps a gold purity
        // after switching to silver; for example, Silver gives Silver925.
        Purity = value == Metal.Gold ? MetalPurity.Gold22K : MetalPurity.Silver925;
    }

    partial void OnLabourChargeChanged(decimal value) => Recalculate();
    partial void OnOtherChargesChanged(decimal value) => Recalculate();
    partial void OnAdvanceChanged(decimal value) => Recalculate();

    /// <summary>
    /// Example: labour 500 plus other 150 makes a total of 650; with an advance of 200, the balance
    /// is 450. Changing Advance alone still recomputes the total from the current charges.
    /// </summary>
    private void Recalculate()
    {
        TotalCharge = LabourCharge + OtherCharges;
        Balance = TotalCharge - Advance;
    }

    [RelayCommand]
    private async Task LoadJobsAsync()
    {
        IsLoading = true;
        try
        {
            Jobs = new ObservableCollection<MaintenanceJob>(await _maintenanceRepository.GetByStatusAsync(FilterStatus));
            // Counted across all jobs, separately from the status filter above.
            ReadyForDeliveryCount = await _maintenanceRepository.GetReadyForDeliveryCountAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private async Task LoadJobsByDateAsync()
    {
        IsLoading = true;
        try
        {
            Jobs = new ObservableCollection<MaintenanceJob>(await _maintenanceRepository.GetByDateRangeAsync(FilterFrom, FilterTo));
            ReadyForDeliveryCount = await _maintenanceRepository.GetReadyForDeliveryCountAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private async Task NewJobAsync()
    {
        IsListMode = false;
        IsEntryMode = true;
        // The number is read when the form opens and saved as it stands; this happens before the
        // fields below are reset.
        MaintenanceNumber = await _maintenanceRepository.GetNextMaintenanceNumberAsync();
        // Clearing CustomerSearch triggers the inherited search, which clears the suggestions
        // because fewer than 2 characters are typed.
        CustomerId = null;
        CustomerName = string.Empty;
        CustomerSearch = string.Empty;
        JewelleryDescription = string.Empty;
        Metal = Metal.Gold;
        Purity = MetalPurity.Gold22K;
        Weight = 0;
        ProblemDescription = string.Empty;
        WorkRequired = string.Empty;
        ExpectedDeliveryDate = null;
        // Zeroing these three fires the change hooks, which return TotalCharge and Balance to 0 as
        // well.
        LabourCharge = 0;
        OtherCharges = 0;
        Advance = 0;
    }

    [RelayCommand]
    private async Task SaveJobAsync()
    {
        // Only the description is required; the customer and charges may stay empty or 0.
        if (string.IsNullOrWhiteSpace(JewelleryDescription))
        {
            StatusMessage = "Jewellery description is required.";
            return;
        }

        IsLoading = true;
        try
        {
            // The job is received today; blank text fields are stored as null.
            await _maintenanceRepository.CreateAsync(new MaintenanceJob
            {
                MaintenanceNumber = MaintenanceNumber,
                CustomerId = CustomerId,
                CustomerName = string.IsNullOrWhiteSpace(CustomerName) ? null : CustomerName,
                ReceivedDate = DateTime.Today,
                ExpectedDeliveryDate = ExpectedDeliveryDate,
                Status = MaintenanceStatus.Received,
                JewelleryDescription = JewelleryDescription,
                Metal = Metal,
                Purity = Purity,
                Weight = Weight,
                ProblemDescription = string.IsNullOrWhiteSpace(ProblemDescription) ? null : ProblemDescription,
                WorkRequired = string.IsNullOrWhiteSpace(WorkRequired) ? null : WorkRequired,
                LabourCharge = LabourCharge,
                OtherCharges = OtherCharges,
                TotalCharge = TotalCharge,
                Advance = Advance,
                Balance = Balance,
            });
            // The reload uses the current status filter, so the new Received job appears only
            // while that filter is Received.
            StatusMessage = $"Job {MaintenanceNumber} saved.";
            BackToList();
            await LoadJobsAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// Moves the selected job to the next status. Delivery stamps today's date and writes the
    /// material added (out of stock) and removed (back into stock) as ledger rows.
    /// </summary>
    [RelayCommand]
    private async Task MoveToNextStatusAsync()
    {
        var job = SelectedJob;
        if (job is null)
        {
            StatusMessage = "Select a job first.";
            return;
        }
        if (job.Status == MaintenanceStatus.Delivered)
        {
            StatusMessage = $"Job {job.MaintenanceNumber} is already delivered.";
            return;
        }

        IsLoading = true;
        try
        {
            // Steps to the enum member one value higher, so the declared order of
            // MaintenanceStatus is the workflow order. The check above stops a delivered job from
            // moving further.
            job.Status = job.Status + 1;
            if (job.Status == MaintenanceStatus.Delivered)
            {
                job.ActualDeliveryDate = DateTime.Today;
                // The weights on the screen are copied only on the step that reaches Delivered; on
                // earlier steps they stay in the fields.
                job.MaterialAddedWeight = MaterialAddedWeight;
                job.MaterialRemovedWeight = MaterialRemovedWeight;
            }
            // job is the list's own object, changed in place before the save; LoadJobsAsync at the
            // end replaces it with freshly read rows.
            await _maintenanceRepository.UpdateAsync(job);

            if (job.Status == MaintenanceStatus.Delivered)
            {
                // Fine weight is gross weight times this factor; for example, with a factor of
                // 0.9, 2 g added gives 1.8 g fine out.
                var factor = PurityHelper.GetPurityFactor(job.Purity);
                // A weight of 0 writes no row. Added material leaves stock, so it goes in
                // WeightOut; removed material returns, so it goes in WeightIn.
                if (job.MaterialAddedWeight > 0)
                    await _stockLedgerRepository.CreateAsync(LedgerRow(job, TransactionType.MaintenanceMaterialAdd,
                        0, job.MaterialAddedWeight, factor, $"Material added in repair {job.MaintenanceNumber}"));
                if (job.MaterialRemovedWeight > 0)
                    await _stockLedgerRepository.CreateAsync(LedgerRow(job, TransactionType.MaintenanceMaterialRemove,
                        job.MaterialRemovedWeight, 0, factor, $"Material removed in repair {job.MaintenanceNumber}"));
                // Cleared only after both ledger writes succeed, so a failure leaves the entered
                // weights on screen.
                MaterialAddedWeight = 0;
                MaterialRemovedWeight = 0;
            }

            StatusMessage = $"Job {job.MaintenanceNumber} is now {job.Status}.";
            await LoadJobsAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    /// <summary>
    /// Builds one ledger row dated today and linked to the job by ReferenceType "Maintenance" and
    /// the job's Id, with both fine weights derived from the given factor.
    /// </summary>
    private static StockLedger LedgerRow(MaintenanceJob job, TransactionType type, decimal weightIn, decimal weightOut,
        decimal factor, string remarks) => new()
    {
        TransactionDate = DateTime.Today,
        Metal = job.Metal,
        Purity = job.Purity,
        TransactionType = type,
        ReferenceType = "Maintenance",
        ReferenceId = job.Id,
        WeightIn = weightIn,
        WeightOut = weightOut,
        FineWeightIn = weightIn * factor,
        FineWeightOut = weightOut * factor,
        Remarks = remarks,
    };

    /// <summary>
    /// Switches modes only and leaves the entry fields as they are; NewJob resets them.
    /// </summary>
    [RelayCommand]
    private void BackToList()
    {
        IsEntryMode = false;
        IsListMode = true;
    }

    [RelayCommand]
    private async Task LoadBackupsAsync()
    {
        try
        {
            // A missing setting becomes an empty folder string, which is passed on to
            // BackupService as it is.
            var folder = await _settingsRepository.GetValueAsync("BackupFolder") ?? string.Empty;
            Backups = new ObservableCollection<BackupInfo>(_backupService.GetBackupHistory(folder));
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task BackupNowAsync()
    {
        try
        {
            var folder = await _settingsRepository.GetValueAsync("BackupFolder") ?? string.Empty;
            // CreateBackup returns the new file's path; only its file name is shown, and the list
            // is then reloaded.
            var filePath = _backupService.CreateBackup(folder);
            StatusMessage = $"Backup created: {System.IO.Path.GetFileName(filePath)}";
            await LoadBackupsAsync();
        }
        catch (Exception ex) { StatusMessage = $"Backup failed: {ex.Message}"; }
    }

    [RelayCommand]
    private void RestoreBackup()
    {
        if (SelectedBackup is null)
        {
            StatusMessage = "Select a backup to restore.";
            return;
        }
        try
        {
            // Runs synchronously, and nothing here reloads data; the message tells the user to
            // restart.
            _backupService.Restore(SelectedBackup.FullPath);
            StatusMessage = $"Restored {SelectedBackup.FileName}. Restart the application to use the restored data.";
        }
        catch (Exception ex) { StatusMessage = $"Restore failed: {ex.Message}"; }
    }
}
