/*
 * Code-behind for the old metal user control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace JewelleryManager.UI.Views.OldMetal;

public partial class OldMetalView : UserControl
{
    public OldMetalView()
    {
        InitializeComponent();
    }
}
