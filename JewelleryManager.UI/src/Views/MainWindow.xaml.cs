/*
 * Container-built main window whose XAML binds to the injected MainViewModel as DataContext.
 */
using JewelleryManager.UI.ViewModels;
using System.Windows;

namespace JewelleryManager.UI.Views;

public partial class MainWindow : Window
{
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
