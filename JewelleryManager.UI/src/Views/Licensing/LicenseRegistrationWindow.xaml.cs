/*
 * Shows the license registration view model as a dialog and turns its close request, or its
 * activation or trial state, into the dialog result.
 */
using System.ComponentModel;
using System.Windows;
using JewelleryManager.UI.ViewModels.Licensing;

namespace JewelleryManager.UI.Views.Licensing;

public partial class LicenseRegistrationWindow : Window
{
    public LicenseRegistrationViewModel ViewModel { get; }

    public LicenseRegistrationWindow(LicenseRegistrationViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = viewModel;

        ViewModel.RequestClose += (bool isAllowed) =>
        {
            // Setting DialogResult throws when the window was not opened as a dialog, so that
            // error is ignored and the window still closes.
            try { DialogResult = isAllowed; } catch { }
            Close();
        };

        Closing += OnWindowClosing;
    }

    private void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (ViewModel.IsActivated || ViewModel.IsTrialAllowed)
        {
            try { DialogResult = true; } catch { }
        }
    }
}
