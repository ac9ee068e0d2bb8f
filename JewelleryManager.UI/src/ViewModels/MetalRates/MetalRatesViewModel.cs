/*
 * Maintains metal rates by day. The list shows the rates stored for SelectedDate, and the entry
 * fields save a rate for that same date, metal and purity, updating the matching row or creating
 * one. Changing SelectedDate reloads the list. The history for the current metal and purity loads
 * only on request or after a save or delete. The purity choices follow the metal through
 * PurityHelper.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Calculators;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using System.Collections.ObjectModel;

namespace JewelleryManager.UI.ViewModels.MetalRates;

public partial class MetalRatesViewModel : ObservableObject
{
    private readonly IMetalRateRepository _metalRateRepository;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private DateTime _selectedDate = DateTime.Today;
    [ObservableProperty] private ObservableCollection<MetalRate> _rates = [];
    [ObservableProperty] private MetalRate? _selectedRate;
    [ObservableProperty] private ObservableCollection<MetalRate> _history = [];

    // Entry fields; the rate is entered for SelectedDate.
    [ObservableProperty] private Metal _metal = Metal.Gold;
    [ObservableProperty] private MetalPurity _purity = MetalPurity.Gold22K;
    [ObservableProperty] private decimal _ratePerGram;

    public IReadOnlyList<Metal> Metals { get; } = [Metal.Gold, Metal.Silver];

    /// <summary>
    /// Recomputed from Metal on each read; it has no backing field, so OnMetalChanged raises its
    /// change notification by hand.
    /// </summary>
    public IReadOnlyList<MetalPurity> AvailablePurities => PurityHelper.GetPuritiesForMetal(Metal);

    public MetalRatesViewModel(IMetalRateRepository metalRateRepository)
    {
        _metalRateRepository = metalRateRepository;
        // The initial SelectedDate comes from a field initializer, which does not fire
        // OnSelectedDateChanged, so this call is what fills the list at first.
        _ = LoadRatesAsync();
    }

    /// <summary>
    /// Reloads for each new date, so the list matches the date a save will use.
    /// </summary>
    partial void OnSelectedDateChanged(DateTime value) => _ = LoadRatesAsync();

    partial void OnMetalChanged(Metal value)
    {
        OnPropertyChanged(nameof(AvailablePurities));
        // Raises AvailablePurities first so the picker holds the new metal's list, then selects
        // the first purity PurityHelper gives for that metal.
        Purity = AvailablePurities[0];
    }

    [RelayCommand]
    private async Task LoadRatesAsync()
    {
        IsLoading = true;
        try
        {
            Rates = new ObservableCollection<MetalRate>(await _metalRateRepository.GetByDateAsync(SelectedDate));
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
        finally { IsLoading = false; }
    }

    [RelayCommand]
    private async Task LoadHistoryAsync()
    {
        try
        {
            // Not reloaded when Metal or Purity changes; the list shows the last pair requested.
            History = new ObservableCollection<MetalRate>(await _metalRateRepository.GetRateHistoryAsync(Metal, Purity, 30));
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    /// <summary>
    /// Updates the row already held for the date, metal and purity, else creates one.
    /// </summary>
    [RelayCommand]
    private async Task SaveRateAsync()
    {
        // Zero and negative rates are refused before any database call.
        if (RatePerGram <= 0)
        {
            StatusMessage = "Rate must be greater than zero.";
            return;
        }

        try
        {
            // Reads the day's rates again rather than using Rates, so a row stored since the last
            // load is still found. If several rows match, only the first is updated.
            var existing = (await _metalRateRepository.GetByDateAsync(SelectedDate))
                .FirstOrDefault(r => r.Metal == Metal && r.Purity == Purity);
            if (existing is null)
            {
                await _metalRateRepository.CreateAsync(new MetalRate
                {
                    Date = SelectedDate, Metal = Metal, Purity = Purity, RatePerGram = RatePerGram,
                });
            }
            else
            {
                // existing is a freshly read object, so the row shown in Rates changes only after
                // the reload below.
                existing.RatePerGram = RatePerGram;
                await _metalRateRepository.UpdateAsync(existing);
            }

            // If either reload below fails, its own catch replaces this message with the error.
            StatusMessage = $"{PurityHelper.GetDisplayName(Purity)} {Metal} rate for {SelectedDate:dd MMM yyyy} saved.";
            await LoadRatesAsync();
            await LoadHistoryAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }

    [RelayCommand]
    private async Task DeleteRateAsync()
    {
        if (SelectedRate is null)
        {
            StatusMessage = "Select a rate to delete.";
            return;
        }

        try
        {
            // Deletes by the selected row's Id. The history reload that follows is for the entry
            // fields' metal and purity, which may differ from the deleted row's.
            await _metalRateRepository.DeleteAsync(SelectedRate.Id);
            StatusMessage = "Rate deleted.";
            await LoadRatesAsync();
            await LoadHistoryAsync();
        }
        catch (Exception ex) { StatusMessage = $"Error: {ex.Message}"; }
    }
}
