/*
 * Drives a license registration dialog. It reads the machine ID and the current license info from
 * ILicenseService, turns the status into a display text, a badge color and two flags, and lets the
 * user copy the ID, paste a key and activate it. The constructor starts LoadLicenseStateAsync
 * without awaiting it, so the bound properties fill in once the service calls complete. A
 * successful activation reloads that state, shows a message box and raises RequestClose with true.
 * ContinueTrial and Close pick the RequestClose argument from IsActivated and IsTrialAllowed.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.UI.ViewModels.Licensing
{
    public partial class LicenseRegistrationViewModel : ObservableObject
    {
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// The toolkit generates a public property that raises PropertyChanged for each
        /// [ObservableProperty] field, named without the underscore and with an upper-case first
        /// letter, for example MachineId.
        /// </summary>
        [ObservableProperty]
        private string _machineId = string.Empty;

        [ObservableProperty]
        private string _licenseStatusText = string.Empty;

        /// <summary>
        /// Copied from the loaded info; the switch in LoadLicenseStateAsync derives the text, badge
        /// color and both flags from the same status.
        /// </summary>
        [ObservableProperty]
        private LicenseStatus _status;

        [ObservableProperty]
        private string _statusBadgeColor = "#38BDF8"; // Sky 400

        [ObservableProperty]
        private string _licenseKey = string.Empty;

        [ObservableProperty]
        private string _registeredTo = string.Empty;

        /// <summary>
        /// Every path that sets this message also sets ActivationMessageColor, so the text and
        /// color never come from different actions.
        /// </summary>
        [ObservableProperty]
        private string _activationMessage = string.Empty;

        [ObservableProperty]
        private string _activationMessageColor = "#4ADE80"; // Green 400

        /// <summary>
        /// True only for the Licensed and TrialActive statuses; together with IsActivated it
        /// decides whether ContinueTrial closes and what Close reports.
        /// </summary>
        [ObservableProperty]
        private bool _isTrialAllowed;

        [ObservableProperty]
        private int _trialDaysRemaining;

        [ObservableProperty]
        private bool _isActivated;

        /// <summary>
        /// Activation calls LoadLicenseStateAsync, whose finally clears this flag while activation
        /// is still running; activation's own finally then clears it again.
        /// </summary>
        [ObservableProperty]
        private bool _isProcessing;

        public event Action<bool>? RequestClose;

        public LicenseRegistrationViewModel(ILicenseService licenseService)
        {
            _licenseService = licenseService;
            // Not awaited, so the constructor returns before the machine ID and status arrive.
            LoadLicenseStateAsync();
        }

        /// <summary>
        /// Public so it can be run again; ActivateLicenseAsync calls it after a successful
        /// activation to refresh every displayed field.
        /// </summary>
        public async Task LoadLicenseStateAsync()
        {
            IsProcessing = true;
            try
            {
                // If either service call throws, the finally still clears IsProcessing and the
                // exception passes to the caller.
                MachineId = await _licenseService.GetMachineIdAsync();
                var info = await _licenseService.GetLicenseInfoAsync();

                Status = info.Status;
                TrialDaysRemaining = info.TrialDaysRemaining;
                RegisteredTo = info.CustomerName;

                switch (info.Status)
                {
                    case LicenseStatus.Licensed:
                        IsTrialAllowed = true;
                        IsActivated = true;
                        // IsPerpetual chooses the lifetime text; otherwise ExpiryDate is shown in
                        // dd MMM yyyy form.
                        LicenseStatusText = info.IsPerpetual
                            ? $"⭐ Commercial Lifetime License — Registered to {info.CustomerName}"
                            : $"⭐ Commercial Subscription (Expires: {info.ExpiryDate:dd MMM yyyy}) — {info.CustomerName}";
                        StatusBadgeColor = "#4ADE80"; // Green 400
                        break;

                    case LicenseStatus.TrialActive:
                        IsTrialAllowed = true;
                        IsActivated = false;
                        // The plural suffix depends on the count: 1 gives "1 day remaining" and 3
                        // gives "3 days remaining".
                        LicenseStatusText = $"⏳ 7-Day Free Trial: {info.TrialDaysRemaining} day{(info.TrialDaysRemaining == 1 ? "" : "s")} remaining";
                        StatusBadgeColor = "#F59E0B"; // Amber 500
                        break;

                    case LicenseStatus.TrialExpired:
                        IsTrialAllowed = false;
                        IsActivated = false;
                        LicenseStatusText = "🚫 7-Day Free Trial has expired. Activation required.";
                        StatusBadgeColor = "#F87171"; // Red 400
                        break;

                    case LicenseStatus.LicenseExpired:
                        IsTrialAllowed = false;
                        IsActivated = false;
                        LicenseStatusText = $"🚫 Subscription Expired on {info.ExpiryDate:dd MMM yyyy}. Renewal required.";
                        StatusBadgeColor = "#F87171"; // Red 400
                        break;

                    case LicenseStatus.Tampered:
                        IsTrialAllowed = false;
                        IsActivated = false;
                        LicenseStatusText = "⚠️ System clock irregularity detected. Please restore correct system time.";
                        StatusBadgeColor = "#EF4444"; // Red 500
                        break;

                    // Any status not listed above falls here, with both flags false.
                    default:
                        IsTrialAllowed = false;
                        IsActivated = false;
                        LicenseStatusText = "Unregistered Copy";
                        StatusBadgeColor = "#94A3B8"; // Slate 400
                        break;
                }
            }
            finally
            {
                IsProcessing = false;
            }
        }

        [RelayCommand]
        private void CopyMachineId()
        {
            // A blank or whitespace ID does nothing and sets no message.
            if (!string.IsNullOrWhiteSpace(MachineId))
            {
                System.Windows.Clipboard.SetText(MachineId);
                ActivationMessage = "✔ System Machine ID copied to clipboard!";
                ActivationMessageColor = "#38BDF8"; // Sky 400
            }
        }

        [RelayCommand]
        private void PasteLicenseKey()
        {
            if (System.Windows.Clipboard.ContainsText())
            {
                // The key is replaced only when the clipboard holds text; Trim drops surrounding
                // spaces or line breaks picked up by the copy.
                LicenseKey = System.Windows.Clipboard.GetText().Trim();
            }
        }

        // Kept out of ActivateLicenseAsync so that its state machine loads where WPF does not.
        private static void ShowActivatedMessage(LicenseValidationResult result)
        {
            System.Diagnostics.Debug.Assert(result.Payload != null);
            System.Windows.MessageBox.Show(
                $"Commercial License successfully activated!\n\n" +
                $"• Registered To: {result.Payload.CustomerName}\n" +
                $"• Edition: {result.Payload.Edition}\n" +
                $"• Validity: {(result.Payload.IsPerpetual ? "Lifetime Perpetual" : $"Expires on {result.Payload.ExpiryDate:dd MMM yyyy}")}\n\n" +
                $"Welcome to Jewellery Manager POS & ERP!",
                "License Activated",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        [RelayCommand]
        private async Task ActivateLicenseAsync()
        {
            // Checked before IsProcessing is set, so an empty key never reaches the service.
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                ActivationMessage = "Please paste or enter your license key.";
                ActivationMessageColor = "#F87171"; // Red 400
                return;
            }

            IsProcessing = true;
            try
            {
                var result = await _licenseService.ActivateLicenseAsync(LicenseKey);
                // Both conditions are required because ShowActivatedMessage reads Payload fields
                // directly.
                if (result.IsValid && result.Payload != null)
                {
                    IsActivated = true;
                    ActivationMessage = $"✔ License activated successfully for {result.Payload.CustomerName}!";
                    ActivationMessageColor = "#4ADE80"; // Green 400

                    // Runs before the dialog closes, so Status, the badge and the status text
                    // reflect the new license.
                    await LoadLicenseStateAsync();

                    // MessageBox.Show blocks until the user presses OK, so RequestClose fires only
                    // after the box is dismissed.
                    ShowActivatedMessage(result);

                    RequestClose?.Invoke(true);
                }
                else
                {
                    ActivationMessage = $"✖ Activation failed: {result.Message}";
                    ActivationMessageColor = "#F87171"; // Red 400
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the activation call or from the reload end up here, and the
                // window stays open to show the message.
                ActivationMessage = $"Error: {ex.Message}";
                ActivationMessageColor = "#F87171"; // Red 400
            }
            finally
            {
                IsProcessing = false;
            }
        }

        [RelayCommand]
        private void ContinueTrial()
        {
            // Does nothing when neither flag is set, for example after TrialExpired,
            // LicenseExpired or Tampered.
            if (IsTrialAllowed || IsActivated)
            {
                RequestClose?.Invoke(true);
            }
        }

        [RelayCommand]
        private void Close()
        {
            // Always raises the event; the argument is false for every status except Licensed and
            // TrialActive, unless an activation in this session succeeded.
            RequestClose?.Invoke(IsActivated || IsTrialAllowed);
        }
    }
}
