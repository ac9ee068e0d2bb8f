/*
 * Code-behind for the customers user control, which only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.Customers;

public partial class CustomersView : System.Windows.Controls.UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }
}
