/*
 * Walks MaintenanceViewModel through a repair job's life: creating it, advancing its status and
 * delivering it with added material. It also covers validation and backup/restore. Open waits for
 * the first load. CreateJob builds a job for a customer picked from the search suggestions, and
 * MoveOn advances the single job one status per call. Afterwards the tests query the repositories
 * to confirm what was stored, including the stock ledger row written on delivery.
 */
using JewelleryManager.Domain.Entities;
using JewelleryManager.Domain.Enums;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.UI.ViewModels.Maintenance;

namespace JewelleryManager.Tests.Screens;

public class MaintenanceTests
{
    private static async Task<MaintenanceViewModel> Open(TestServices services)
    {
        var vm = services.Get<MaintenanceViewModel>();
        // The view model starts loading by itself when created, so the test waits until that load
        // ends before sending commands.
        await TestServices.WaitUntil(() => !vm.IsLoading);
        return vm;
    }

    private static async Task CreateJob(MaintenanceViewModel vm, TestServices services)
    {
        // The customer is written straight to the repository so the search below has something to
        // find.
        await services.Get<ICustomerRepository>().CreateAsync(new Customer { CustomerCode = "C1", Name = "Asha Rao", Mobile = "9000000001" });
        await vm.NewJobCommand.ExecuteAsync(null);
        vm.CustomerSearch = "Asha";
        // Suggestions update asynchronously after CustomerSearch changes.
        await TestServices.WaitUntil(() => vm.CustomerSuggestions.Count == 1);
        vm.SelectCustomerCommand.Execute(vm.CustomerSuggestions[0]);
        vm.JewelleryDescription = "Chain";
        vm.Weight = 12.5m;
        // Labour 300 + other 200 gives a total of 500; less the 100 advance, the balance is 400.
        vm.LabourCharge = 300;
        vm.OtherCharges = 200;
        vm.Advance = 100;
        await vm.SaveJobCommand.ExecuteAsync(null);
    }

    private static async Task MoveOn(MaintenanceViewModel vm, int times)
    {
        for (var i = 0; i < times; i++)
        {
            // Filtering by the job's current status (Received before any job is selected) leaves
            // exactly the one job in the list for Single.
            vm.FilterStatus = vm.SelectedJob?.Status ?? MaintenanceStatus.Received;
            await vm.LoadJobsCommand.ExecuteAsync(null);
            vm.SelectedJob = vm.Jobs.Single();
            await vm.MoveToNextStatusCommand.ExecuteAsync(null);
        }
    }

    [Fact]
    public async Task NewJobStoresTotalsAndBalanceAndIsListedAsReceived()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await CreateJob(vm, services);

        var job = Assert.Single(vm.Jobs);
        Assert.StartsWith("MNT-", job.MaintenanceNumber);
        Assert.Equal("Asha Rao", job.CustomerName);
        Assert.NotNull(job.CustomerId);
        Assert.Equal(500m, job.TotalCharge);
        Assert.Equal(400m, job.Balance);
        Assert.Equal(MaintenanceStatus.Received, job.Status);
    }

    [Fact]
    public async Task JobMovedToReadyCountsForDelivery()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await CreateJob(vm, services);
        // Two moves take the job from Received to Ready.
        await MoveOn(vm, 2);

        Assert.Equal(1, vm.ReadyForDeliveryCount);
        vm.FilterStatus = MaintenanceStatus.Ready;
        await vm.LoadJobsCommand.ExecuteAsync(null);
        Assert.Single(vm.Jobs);
    }

    [Fact]
    public async Task DeliveryWritesLedgerRowAndDeliveryDate()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await CreateJob(vm, services);
        await MoveOn(vm, 2);
        // The material weight is set before the move to Delivered, because delivery is when the
        // ledger row is written.
        vm.MaterialAddedWeight = 0.5m;
        await MoveOn(vm, 1);

        var job = await services.Get<IMaintenanceRepository>().GetByIdAsync(vm.SelectedJob!.Id);
        Assert.Equal(MaintenanceStatus.Delivered, job!.Status);
        Assert.Equal(DateTime.Today, job.ActualDeliveryDate);
        var row = Assert.Single(await services.Get<IStockLedgerRepository>().GetByReferenceAsync("Maintenance", job.Id));
        Assert.Equal(TransactionType.MaintenanceMaterialAdd, row.TransactionType);
        // Added material leaves stock, so it is a WeightOut with nothing in.
        Assert.Equal(0.5m, row.WeightOut);
        Assert.Equal(0m, row.WeightIn);
    }

    [Fact]
    public async Task MissingDescriptionIsRefused()
    {
        using var services = new TestServices();
        var vm = await Open(services);
        await vm.NewJobCommand.ExecuteAsync(null);
        await vm.SaveJobCommand.ExecuteAsync(null);

        Assert.Equal("Jewellery description is required.", vm.StatusMessage);
        // The refused save stores no job.
        Assert.Empty(await services.Get<IMaintenanceRepository>().GetByStatusAsync(MaintenanceStatus.Received));
    }

    [Fact]
    public async Task BackupNowIsListedAndRestoreBringsBackChangedValue()
    {
        using var services = new TestServices();
        var settings = services.Get<ISettingsRepository>();
        // Backups go to a folder under the test's own directory.
        await settings.SetValueAsync("BackupFolder", Path.Combine(services.Folder, "backups"), "Backup");
        var vm = await Open(services);

        var original = await settings.GetValueAsync("BusinessGSTIN");
        await vm.BackupNowCommand.ExecuteAsync(null);
        var backup = Assert.Single(vm.Backups);
        Assert.Contains(backup.FileName, vm.StatusMessage);

        await settings.SetValueAsync("BusinessGSTIN", "CHANGED", "Business");
        vm.SelectedBackup = backup;
        // Restore runs synchronously; the status asks for a restart, yet a settings read straight
        // afterwards already shows the backed-up value.
        vm.RestoreBackupCommand.Execute(null);

        Assert.Contains("Restart", vm.StatusMessage);
        Assert.Equal(original, await settings.GetValueAsync("BusinessGSTIN"));
    }
}
