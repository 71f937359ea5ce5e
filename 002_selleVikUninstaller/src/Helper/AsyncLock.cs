/*
 * Provides a one-at-a-time async lock: LockAsync waits on a single-slot semaphore and returns a
 * Holder whose Dispose releases that slot, so callers guard a section with using (await
 * LockAsync()) and others wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Uninstaller.Helper
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<Holder> LockAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await _semaphore.WaitAsync(cancellationToken);
            return new Holder(_semaphore);
        }
    }

    public class Holder : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;

        public Holder(SemaphoreSlim semaphore)
        {
            _semaphore = semaphore;
        }

        public void Dispose()
        {
            _semaphore.Release(1);
        }
    }
}
