/*
 * Builds a day's stock check and day closing for a screen: LoadAsync turns stock summary rows into
 * editable entries and reads today's validation and closing flags. SaveValidationAsync writes one
 * validation record per entry, posts a ledger adjustment for each entry whose physical weight
 * differs from the system weight, and then marks today's closing row as validated, creating that
 * row if needed. CloseDayAsync marks today's closing row as closed. Both commands report their
 * outcome or any exception through StatusMessage rather than throwing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.Stock
{
    /// <summary>
    /// Input row for LoadAsync; CurrentWeight becomes both the system and the starting physical
    /// weight of an entry.
    /// </summary>
    public class StockSummaryItem
    {
        public Metal Metal { get; set; }

        public MetalPurity Purity { get; set; }

        public string PurityName { get; set; } = string.Empty;

        public decimal CurrentWeight { get; set; }
    }

    public partial class ValidationEntry : ObservableObject
    {
        public Metal Metal { get; set; }

        public MetalPurity Purity { get; set; }

        public string PurityName { get; set; } = string.Empty;

        public decimal SystemWeight { get; set; }

        /// <summary>
        /// Raising a change for Difference keeps a bound difference column current as the user
        /// edits the physical weight.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Difference))]
        private decimal _physicalWeight;

        [ObservableProperty]
        private string? _reason;

        /// <summary>
        /// Positive means more metal was counted than the ledger holds, negative means less; for
        /// example, physical 9.5 against system 10 gives -0.5.
        /// </summary>
        public decimal Difference => PhysicalWeight - SystemWeight;
    }

    /// <summary>
    /// Today's count of physical stock against the ledger, and the day's closing.
    /// </summary>
    public partial class DailyStockValidationViewModel : ObservableObject
    {
        private readonly IStockLedgerRepository _stockLedgerRepository;
        private readonly IStockValidationRepository _stockValidationRepository;
        private readonly IDayClosingRepository _dayClosingRepository;
        /// <summary>
        /// Awaited only after every record and the closing row are written; if it throws, the data
        /// stays saved but the status shows the error.
        /// </summary>
        private readonly Func<Task> _afterSave;

        [ObservableProperty] private ObservableCollection<ValidationEntry> _entries = [];
        [ObservableProperty] private bool _isValidationCompleted;
        [ObservableProperty] private bool _isDayClosed;
        [ObservableProperty] private string _statusMessage = string.Empty;

        public DailyStockValidationViewModel(
            IStockLedgerRepository stockLedgerRepository,
            IStockValidationRepository stockValidationRepository,
            IDayClosingRepository dayClosingRepository,
            Func<Task> afterSave)
        {
            _stockLedgerRepository = stockLedgerRepository;
            _stockValidationRepository = stockValidationRepository;
            _dayClosingRepository = dayClosingRepository;
            _afterSave = afterSave;
        }

        /// <summary>
        /// One entry per stock row; the physical weight starts at the system weight, so an entry
        /// left untouched saves with no difference.
        /// </summary>
        public async Task LoadAsync(IEnumerable<StockSummaryItem> stock)
        {
            // Replaces the whole collection, so entries edited earlier are discarded on reload.
            Entries = new ObservableCollection<ValidationEntry>(stock.Select(item => new ValidationEntry
            {
                Metal = item.Metal,
                Purity = item.Purity,
                PurityName = item.PurityName,
                SystemWeight = item.CurrentWeight,
                PhysicalWeight = item.CurrentWeight,
            }));
            IsValidationCompleted = await _stockValidationRepository.IsValidationCompletedAsync(DateTime.Today);
            IsDayClosed = await _dayClosingRepository.IsDayClosedAsync(DateTime.Today);
        }

        [RelayCommand]
        private async Task SaveValidationAsync()
        {
            try
            {
                // Counts only entries that posted a ledger row, for the status message.
                var adjustments = 0;
                foreach (var entry in Entries)
                {
                    var validation = new StockValidation
                    {
                        ValidationDate = DateTime.Today,
                        Metal = entry.Metal,
                        Purity = entry.Purity,
                        SystemWeight = entry.SystemWeight,
                        PhysicalWeight = entry.PhysicalWeight,
                        Difference = entry.Difference,
                        Reason = string.IsNullOrWhiteSpace(entry.Reason) ? null : entry.Reason,
                    };
                    // Entries with no difference still get a validation record, just without an
                    // adjustment.
                    if (entry.Difference != 0)
                    {
                        // A gain goes in and a loss goes out, by the size of the difference.
                        var weight = Math.Abs(entry.Difference);
                        // Fine weight is the absolute weight times the purity factor, so a -0.5
                        // difference with factor f posts 0.5 out and 0.5 × f fine out.
                        var fine = weight * PurityHelper.GetPurityFactor(entry.Purity);
                        var gain = entry.Difference > 0;
                        // The id returned for the new ledger row is kept on the validation so the
                        // adjustment can be traced back to it.
                        validation.AdjustmentLedgerId = await _stockLedgerRepository.CreateAsync(new StockLedger
                        {
                            TransactionDate = DateTime.Today,
                            Metal = entry.Metal,
                            Purity = entry.Purity,
                            TransactionType = TransactionType.StockValidationAdjustment,
                            ReferenceType = "StockValidation",
                            WeightIn = gain ? weight : 0,
                            WeightOut = gain ? 0 : weight,
                            FineWeightIn = gain ? fine : 0,
                            FineWeightOut = gain ? 0 : fine,
                            Remarks = $"Stock validation {entry.PurityName}: {validation.Reason}",
                        });
                        validation.AdjustmentCreated = true;
                        adjustments++;
                    }
                    // Each record is written inside the loop, so records written before an
                    // exception stay written.
                    await _stockValidationRepository.CreateAsync(validation);
                }

                // An existing row keeps its other fields and only gains the validated flag; a new
                // one is opened now with that flag set.
                var closing = await _dayClosingRepository.GetByDateAsync(DateTime.Today);
                if (closing is null)
                {
                    await _dayClosingRepository.CreateAsync(new DayClosing
                    {
                        BusinessDate = DateTime.Today,
                        OpenedAt = DateTime.Now,
                        StockValidationCompleted = true,
                    });
                }
                else
                {
                    closing.StockValidationCompleted = true;
                    await _dayClosingRepository.UpdateAsync(closing);
                }

                await _afterSave();
                StatusMessage = $"Stock validation saved; {adjustments} adjustment(s) posted.";
            }
            catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        }

        [RelayCommand]
        private async Task CloseDayAsync()
        {
            try
            {
                // The repository is checked again rather than IsDayClosed, so a closing made
                // elsewhere since loading is still caught.
                if (await _dayClosingRepository.IsDayClosedAsync(DateTime.Today))
                {
                    StatusMessage = "Today is already closed.";
                    return;
                }

                var closing = await _dayClosingRepository.GetByDateAsync(DateTime.Today);
                if (closing is null)
                {
                    closing = new DayClosing { BusinessDate = DateTime.Today, OpenedAt = DateTime.Now };
                    // The returned id is stored so the UpdateAsync below targets the row just
                    // created.
                    closing.Id = await _dayClosingRepository.CreateAsync(closing);
                }
                closing.IsClosed = true;
                closing.ClosedAt = DateTime.Now;
                // Records the operating-system account name of whoever runs the program.
                closing.ClosedBy = Environment.UserName;
                await _dayClosingRepository.UpdateAsync(closing);
                IsDayClosed = true;
                StatusMessage = "Day closed.";
            }
            catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        }
    }
}
