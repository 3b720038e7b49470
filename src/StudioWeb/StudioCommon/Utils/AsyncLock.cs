namespace UiPath.StudioWeb.StudioCommon.Utils;

/// <summary>
/// A lock that can be awaited; disposing what Acquire gives releases it.
/// </summary>
internal sealed class AsyncLock
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task<IDisposable> Acquire()
    {
        await _semaphore.WaitAsync();
        return new Releaser(_semaphore);
    }

    public IDisposable AcquireSync()
    {
        _semaphore.Wait();
        return new Releaser(_semaphore);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        public void Dispose() => semaphore.Release();
    }
}
