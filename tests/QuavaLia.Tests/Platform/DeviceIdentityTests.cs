/*
 * Checks that a device fingerprint is 64 lowercase hex characters and that two separate instances
 * give the same one.
 */
using QuavaLia.Platform.SystemIntegration;

namespace QuavaLia.Tests.Platform;

public class DeviceIdentityTests
{
    [Fact]
    public void TwoInstancesGiveTheSameFingerprint()
    {
        var first = new DeviceIdentity().Fingerprint;

        Assert.Matches("^[0-9a-f]{64}$", first);
        Assert.Equal(first, new DeviceIdentity().Fingerprint);
    }
}
