/*
 * Code-behind for an informational user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.About;

public partial class AboutView : System.Windows.Controls.UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
