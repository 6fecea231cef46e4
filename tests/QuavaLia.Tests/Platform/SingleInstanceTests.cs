using QuavaLia.Platform.SystemIntegration;

namespace QuavaLia.Tests.Platform;

public class SingleInstanceTests
{
    [Fact]
    public async Task ASecondInstanceIsNotPrimaryAndItsSignalActivatesTheFirst()
    {
        var name = "QuavaLia-test-" + Guid.NewGuid().ToString("N")[..8];
        using var first = SingleInstance.Acquire(TimeSpan.Zero, name);
        var activated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        first.ListenForActivation(() => activated.TrySetResult());

        using var second = SingleInstance.Acquire(TimeSpan.Zero, name);
        Assert.True(first.IsPrimary);
        Assert.False(second.IsPrimary);

        second.SignalPrimary();
        await activated.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
