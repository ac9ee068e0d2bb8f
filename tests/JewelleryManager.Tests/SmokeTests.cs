using JewelleryManager.Domain.Interfaces;

namespace JewelleryManager.Tests;

public class SmokeTests
{
    [Fact]
    public async Task InitializedDatabaseHasSettings()
    {
        using var services = new TestServices();
        var value = await services.Get<ISettingsRepository>().GetValueAsync("BusinessGSTIN");
        Assert.NotNull(value);
    }
}
