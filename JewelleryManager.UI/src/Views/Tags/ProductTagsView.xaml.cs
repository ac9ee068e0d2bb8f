/*
 * Code-behind for the product tags user control; it only loads the XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using JewelleryManager.Domain.Entities;
using JewelleryManager.UI.ViewModels.Tags;

namespace JewelleryManager.UI.Views.Tags;

/// <summary>
/// Interaction logic for ProductTagsView.xaml
/// </summary>
public partial class ProductTagsView : UserControl
{
    public ProductTagsView()
    {
        InitializeComponent();
    }
}
