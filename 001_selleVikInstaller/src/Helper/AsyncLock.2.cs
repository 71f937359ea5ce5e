using System;
using System.Threading;
using System.Threading.Tasks;

namespace selleVik.Installer.Helper
{
    public class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<Holder> LockAsync(CancellationToken cancellationToken=default)
        {
            await _semaphore.WaitAsync(cancellationToken);
            return new Holder(_semaphore);
        }
    }

    public class Holder: IDisposable
    {
        private readonly SemaphoreSlim _semaphore;

        public Holder(SemaphoreSlim semaphore)
        {
            this._semaphore = semaphore;
        }

        public void Dispose()
        {
            _semaphore.Release(1);
        }
    }
}
