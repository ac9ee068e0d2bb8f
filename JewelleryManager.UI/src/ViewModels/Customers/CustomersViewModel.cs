/*
 * Backs a customer list screen: it loads customers from a repository, filters them by search text
 * and an inactive flag, runs a create-or-edit form, switches customers between active and
 * inactive, and opens statement and payment dialogs. The Edit* fields are a buffer for the form.
 * NewCustomerAsync or EditCustomer fills them and sets IsEditing and IsNewCustomer, and
 * SaveCustomerAsync later reads them, using IsNewCustomer to choose between create and update.
 * After each successful change the whole list is fetched again and replaced.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JewelleryManager.Application.Interfaces;
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.Views.Customers;
using JewelleryManager.UI.Views.Payments;

namespace JewelleryManager.UI.ViewModels.Customers
{
    public partial class CustomersViewModel : ObservableObject
    {
        /// <summary>
        /// These dependencies serve the loads and saves here and are also passed to the dialogs
        /// that this model opens.
        /// </summary>
        private readonly ICustomerRepository _customerRepository;
        private readonly IStatementValidationService _statementService;
        private readonly IPaymentRepository _paymentRepository;
        private readonly ISettingsRepository _settingsRepository;

        /// <summary>
        /// Each load or search assigns a new collection rather than changing this one in place, so
        /// the generated Customers property reports a change of the whole list.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<Customer> _customers = new();

        /// <summary>
        /// The commands act on this customer when none is passed to them, and saving an edit writes
        /// the form's values into this object.
        /// </summary>
        [ObservableProperty]
        private Customer? _selectedCustomer;

        /// <summary>
        /// The generated setter calls OnSearchTextChanged, so each change of the text starts a
        /// search.
        /// </summary>
        [ObservableProperty]
        private string _searchText = string.Empty;

        /// <summary>
        /// Set by NewCustomerAsync and EditCustomer; cleared by a successful save or by CancelEdit.
        /// </summary>
        [ObservableProperty]
        private bool _isEditing;

        /// <summary>
        /// SaveCustomerAsync reads this flag to choose CreateAsync over UpdateAsync.
        /// </summary>
        [ObservableProperty]
        private bool _isNewCustomer;

        /// <summary>
        /// Passed to GetAllAsync; a change triggers OnShowInactiveChanged.
        /// </summary>
        [ObservableProperty]
        private bool _showInactive;

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private string _statusMessage = string.Empty;

        /// <summary>
        /// The form fields are only copied into a customer on save, so closing the form without
        /// saving leaves the entity as it was.
        /// </summary>
        [ObservableProperty]
        private string _editName = string.Empty;

        [ObservableProperty]
        private string _editMobile = string.Empty;

        [ObservableProperty]
        private string _editAlternateMobile = string.Empty;

        [ObservableProperty]
        private string _editAddress = string.Empty;

        [ObservableProperty]
        private string _editCity = string.Empty;

        [ObservableProperty]
        private string _editEmail = string.Empty;

        [ObservableProperty]
        private string _editNotes = string.Empty;

        /// <summary>
        /// For an existing customer this is only shown; the update path never writes it back.
        /// </summary>
        [ObservableProperty]
        private string _editCustomerCode = string.Empty;

        /// <summary>
        /// Incremented by each search and compared after the repository call returns.
        /// </summary>
        private int _searchVersion;

        public CustomersViewModel(
            ICustomerRepository customerRepository,
            IStatementValidationService statementService,
            IPaymentRepository paymentRepository,
            ISettingsRepository settingsRepository)
        {
            _customerRepository = customerRepository;
            _statementService = statementService;
            _paymentRepository = paymentRepository;
            _settingsRepository = settingsRepository;

#pragma warning disable CS4014
            // The load runs without being awaited, so the constructor returns before the customers
            // arrive; the method catches its own exceptions and reports them through
            // StatusMessage.
            LoadCustomersAsync();
#pragma warning restore CS4014
        }

        /// <summary>
        /// The generated command is named LoadCustomersCommand.
        /// </summary>
        [RelayCommand]
        private async Task LoadCustomersAsync()
        {
            IsLoading = true;
            try
            {
                var customers = await _customerRepository.GetAllAsync(ShowInactive);
                Customers = new ObservableCollection<Customer>(customers);
            }
            catch (Exception ex)
            {
                // On failure the previous list stays in place and only the message changes.
                StatusMessage = $"Error: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task SearchCustomersAsync()
        {
            // Each search takes a number, and one overtaken by a later search shows nothing.
            var version = ++_searchVersion;
            // Text that is empty or only whitespace counts as no search, and the full list is
            // loaded instead.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                await LoadCustomersAsync();
                return;
            }

            IsLoading = true;
            try
            {
                var customers = await _customerRepository.SearchAsync(SearchText);
                // Example: typing "a" takes version 1 and "ab" takes version 2; if the search for
                // "a" finishes last, 1 differs from 2 and its results are dropped.
                if (version == _searchVersion) Customers = new ObservableCollection<Customer>(customers);
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }

        [RelayCommand]
        private async Task NewCustomerAsync()
        {
            // The form opens before the code is fetched.
            IsNewCustomer = true;
            IsEditing = true;
            // The code is fetched when the form opens, not when it is saved, so it is only a
            // preview. It is passed unchanged into the created customer. If it cannot be fetched,
            // the form closes again.
            try
            {
                EditCustomerCode = await _customerRepository.GetNextCustomerCodeAsync();
            }
            catch (Exception ex)
            {
                IsEditing = false;
                StatusMessage = $"Error: {ex.Message}";
                return;
            }
            // The fields are cleared only after the code has been fetched.
            EditName = string.Empty;
            EditMobile = string.Empty;
            EditAlternateMobile = string.Empty;
            EditAddress = string.Empty;
            EditCity = string.Empty;
            EditEmail = string.Empty;
            EditNotes = string.Empty;
            // Clearing the selection keeps the form from being tied to an existing customer.
            SelectedCustomer = null;
        }

        [RelayCommand]
        private void EditCustomer()
        {
            // With no selected customer, the form does not open.
            if (SelectedCustomer == null) return;
            IsNewCustomer = false;
            IsEditing = true;
            EditCustomerCode = SelectedCustomer.CustomerCode;
            EditName = SelectedCustomer.Name;
            EditMobile = SelectedCustomer.Mobile;
            // Null optional values become empty strings for the form; saving turns blank values
            // back into null.
            EditAlternateMobile = SelectedCustomer.AlternateMobile ?? string.Empty;
            EditAddress = SelectedCustomer.Address ?? string.Empty;
            EditCity = SelectedCustomer.City ?? string.Empty;
            EditEmail = SelectedCustomer.Email ?? string.Empty;
            EditNotes = SelectedCustomer.Notes ?? string.Empty;
        }

        [RelayCommand]
        private async Task SaveCustomerAsync()
        {
            // Values that are only whitespace count as missing; the form stays open so the user
            // can correct them.
            if (string.IsNullOrWhiteSpace(EditName) || string.IsNullOrWhiteSpace(EditMobile))
            {
                StatusMessage = "Name and Mobile are required.";
                return;
            }

            try
            {
                if (IsNewCustomer)
                {
                    // Blank optional fields are stored as null and the rest are trimmed. For
                    // example, "  Pune " becomes "Pune", and "   " becomes null.
                    var customer = new Customer
                    {
                        CustomerCode = EditCustomerCode,
                        Name = EditName.Trim(),
                        Mobile = EditMobile.Trim(),
                        AlternateMobile = string.IsNullOrWhiteSpace(EditAlternateMobile) ? null : EditAlternateMobile.Trim(),
                        Address = string.IsNullOrWhiteSpace(EditAddress) ? null : EditAddress.Trim(),
                        City = string.IsNullOrWhiteSpace(EditCity) ? null : EditCity.Trim(),
                        Email = string.IsNullOrWhiteSpace(EditEmail) ? null : EditEmail.Trim(),
                        Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim(),
                        IsActive = true
                    };

                    await _customerRepository.CreateAsync(customer);
                    StatusMessage = $"Customer {EditName} created successfully.";
                }
                else if (SelectedCustomer != null)
                {
                    // The values are written into the selected entity itself before UpdateAsync is
                    // called.
                    SelectedCustomer.Name = EditName.Trim();
                    SelectedCustomer.Mobile = EditMobile.Trim();
                    SelectedCustomer.AlternateMobile = string.IsNullOrWhiteSpace(EditAlternateMobile) ? null : EditAlternateMobile.Trim();
                    SelectedCustomer.Address = string.IsNullOrWhiteSpace(EditAddress) ? null : EditAddress.Trim();
                    SelectedCustomer.City = string.IsNullOrWhiteSpace(EditCity) ? null : EditCity.Trim();
                    SelectedCustomer.Email = string.IsNullOrWhiteSpace(EditEmail) ? null : EditEmail.Trim();
                    SelectedCustomer.Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim();

                    await _customerRepository.UpdateAsync(SelectedCustomer);
                    StatusMessage = $"Customer {EditName} updated successfully.";
                }

                // These steps run only if the create or update did not throw; otherwise the form
                // stays open with its values.
                IsEditing = false;
                await LoadCustomersAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error saving: {ex.Message}";
            }
        }

        [RelayCommand]
        private void CancelEdit()
        {
            // The form values are left as they are; the next NewCustomerAsync or EditCustomer call
            // overwrites them.
            IsEditing = false;
            StatusMessage = string.Empty;
        }

        [RelayCommand]
        private async Task ToggleActiveAsync()
        {
            if (SelectedCustomer == null) return;

            // Flipped locally first; a failed update flips it back.
            SelectedCustomer.IsActive = !SelectedCustomer.IsActive;
            try
            {
                await _customerRepository.UpdateAsync(SelectedCustomer);
            }
            catch (Exception ex)
            {
                // A second flip restores the value the customer had before the toggle.
                SelectedCustomer.IsActive = !SelectedCustomer.IsActive;
                StatusMessage = $"Error: {ex.Message}";
                return;
            }

            // The message is built from the flipped value, so a customer that was inactive reads
            // "activated".
            StatusMessage = $"Customer {SelectedCustomer.Name} {(SelectedCustomer.IsActive ? "activated" : "deactivated")}.";
            await LoadCustomersAsync();
        }

        /// <summary>
        /// The customer can come in as the command parameter, for example from a row; if none is
        /// passed, the selected customer is used, and with neither present no dialog opens.
        /// </summary>
        [RelayCommand]
        private void OpenStatement(Customer? customer)
        {
            var target = customer ?? SelectedCustomer;
            if (target == null) return;

            var dialog = new CustomerStatementDialog(
                target.Id,
                _statementService,
                _customerRepository,
                _paymentRepository,
                _settingsRepository)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };

            // ShowDialog blocks until the dialog closes; the list is not reloaded afterwards.
            dialog.ShowDialog();
        }

        [RelayCommand]
        private async Task RecordPaymentAsync(Customer? customer)
        {
            // Unlike the statement, this dialog opens even with no customer and receives a null
            // id.
            var target = customer ?? SelectedCustomer;
            var dialog = new RecordPaymentDialog(
                _customerRepository,
                _paymentRepository,
                _statementService,
                _settingsRepository,
                target?.Id)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };

            var result = dialog.ShowDialog();

            // ShowDialog returns a nullable bool; only true counts as recorded, while false or
            // null leaves the list and the message unchanged.
            if (result == true)
            {
                StatusMessage = "Payment recorded successfully.";
                await LoadCustomersAsync();
            }
        }

        /// <summary>
        /// The toolkit generates this hook and calls it after SearchText changes.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            // Every keystroke starts a new search without awaiting or cancelling the previous one;
            // only the latest one started decides the list shown.
            SearchCustomersAsync();
        }

        /// <summary>
        /// The hook runs after the generated ShowInactive setter stores the new value.
        /// </summary>
        partial void OnShowInactiveChanged(bool value)
        {
            // Reloads with the new flag, through the search, so entered search text still applies.
            SearchCustomersAsync();
        }
    }
}
