/*
 * Code-behind for the stock view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Stock
{
    public partial class StockView : UserControl
    {
        public StockView()
        {
            InitializeComponent();
        }
    }
}
