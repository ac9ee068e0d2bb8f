using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using Microsoft.Win32;

namespace JewelleryManager.UI.ViewModels.Stock
{
    /// <summary>
    /// Read-only recorded weight for one metal and purity pair.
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
        /// Staff edit this value, so it raises change notifications for the bound entry field.
        /// </summary>
        [ObservableProperty]
        private decimal _physicalWeight;

        [ObservableProperty]
        private string? _reason;

        /// <summary>
        /// Positive when more metal was weighed than recorded, negative when less; for example,
        /// 10.5 weighed against 10.0 recorded gives 0.5.
        /// </summary>
        public decimal Difference => PhysicalWeight - SystemWeight;
    }
}
