/*
 * Provides an awaitable mutual-exclusion lock. LockAsync waits on a single-slot semaphore and
 * returns a Holder whose Dispose releases that slot, so a caller keeps the lock for the duration
 * of a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Installer.Helper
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
