using QuavaLia.Tests.TestSupport;

namespace QuavaLia.Tests.Sync;

public class DeviceTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task TwoDevicesRegisterBeatSeeRenameAndRemoveEachOther()
    {
        var email = OpsServerHost.NewEmail();
        using var a = new ClientDevice("Desk").WireCrossDevice();
        using var b = new ClientDevice("Laptop").WireCrossDevice();
        await a.SignInAsync(email);
        await b.SignInAsync(email);
        await Task.WhenAll(a.Started, b.Started).WaitAsync(Wait);

        await a.Devices.HeartbeatOnceAsync();
        Assert.Contains(a.Devices.OtherDevices, d => d.DeviceId == b.DeviceId && d.Name == "Laptop");

        await b.Devices.RenameAsync(a.DeviceId, "Study");
        Assert.Equal("Study", (await a.Devices.RefreshAsync())!.Single(d => d.DeviceId == a.DeviceId).Name);

        var revoked = new TaskCompletionSource();
        a.Devices.Revoked += () => revoked.TrySetResult();
        await b.Devices.RemoveAsync(a.DeviceId);
        Assert.DoesNotContain(b.Devices.Devices, d => d.DeviceId == a.DeviceId);
        await a.Devices.HeartbeatOnceAsync();
        Assert.True(a.Account.IsSignedIn);              // a heartbeat does not declare the removal
        await a.Devices.EnsureRegisteredAsync();         // register does, as at the next start or on the Devices page

        await revoked.Task.WaitAsync(Wait);
        Assert.False(a.Account.IsSignedIn);
        Assert.True(b.Account.IsSignedIn);
    }
}
