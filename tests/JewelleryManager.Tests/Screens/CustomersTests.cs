/*
 * Drives CustomersViewModel through its commands as the screen does, then checks the repository.
 * The Edit* properties hold the form, and NewCustomerCommand fills in the next customer code.
 * SaveCustomerCommand writes the form and refreshes Customers. Commands that act on one customer
 * read SelectedCustomer, so it must be set first.
 */
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Customers;

namespace JewelleryManager.Tests.Screens;

public class CustomersTests
{
    [Fact]
    public async Task CreateEditFindAndDeactivateCustomers()
    {
        using var services = new TestServices();
        var vm = services.Get<CustomersViewModel>();

        foreach (var (code, name) in new[] { ("CUST-0001", "Asha Rao"), ("CUST-0002", "Ravi Kumar") })
        {
            await vm.NewCustomerCommand.ExecuteAsync(null);
            Assert.Equal(code, vm.EditCustomerCode);
            vm.EditName = name;
            // code[^4..] is the code's last four characters, giving distinct mobiles such as
            // 984000001.
            vm.EditMobile = "98400" + code[^4..];
            await vm.SaveCustomerCommand.ExecuteAsync(null);
        }

        vm.SelectedCustomer = Assert.Single(vm.Customers, c => c.CustomerCode == "CUST-0002");
        vm.EditCustomerCommand.Execute(null);
        vm.EditCity = "Madurai";
        await vm.SaveCustomerCommand.ExecuteAsync(null);

        vm.SearchText = "ravi";
        // The search is applied asynchronously, so the list is polled until it narrows to one.
        await TestServices.WaitUntil(() => vm.Customers.Count == 1);
        var found = vm.Customers[0];
        Assert.Equal(("CUST-0002", "Madurai"), (found.CustomerCode, found.City));

        vm.SelectedCustomer = found;
        await vm.ToggleActiveCommand.ExecuteAsync(null);
        var active = await services.Get<ICustomerRepository>().GetAllAsync();
        // After deactivation, only CUST-0001 is returned by the default GetAllAsync.
        Assert.Equal("CUST-0001", Assert.Single(active).CustomerCode);
    }

    [Fact]
    public async Task MissingMobileIsRefused()
    {
        using var services = new TestServices();
        var vm = services.Get<CustomersViewModel>();

        await vm.NewCustomerCommand.ExecuteAsync(null);
        vm.EditName = "Asha Rao";
        await vm.SaveCustomerCommand.ExecuteAsync(null);

        Assert.Equal("Name and Mobile are required.", vm.StatusMessage);
        Assert.Empty(await services.Get<ICustomerRepository>().GetAllAsync(true));
    }
}
