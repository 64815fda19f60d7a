namespace CheetahPrintUtility.Tests;

public static class Wait
{
    /// <summary>
    /// Waits until the condition holds, failing after the timeout.
    /// </summary>
    public static async Task Until(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting");
            await Task.Delay(20);
        }
    }
}
