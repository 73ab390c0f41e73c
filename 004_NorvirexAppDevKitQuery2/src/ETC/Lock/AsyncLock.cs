/*
 * Async mutual exclusion built on a semaphore with a single slot. LockAsync completes with an
 * IDisposable once the slot is taken, and disposing it gives the slot back, so callers wrap the
 * guarded section in a using block.
 */
namespace Norvirex.AppDevKit.Query2.ETC.Lock
{
    using System.Threading.Tasks;
    using System.Threading;
    using System;

    public sealed class AsyncLock
    {
        /// <summary>
        /// A single Releaser is built once and shared by every acquisition, because releasing needs
        /// no per-call state.
        /// </summary>
        private readonly Task<IDisposable> m_releaser;
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);

        public AsyncLock()
        {
            m_releaser = Task.FromResult((IDisposable)new Releaser(this));
        }

        public Task<IDisposable> LockAsync()
        {
            var wait = m_semaphore.WaitAsync();

            // If the wait already finished, the cached completed task is returned without
            // allocating anything. Otherwise a synchronous continuation maps the wait's completion
            // to that same releaser, which is passed in as state.
            return wait.IsCompleted ?
                m_releaser :
                wait.ContinueWith((_, state) => (IDisposable)state,
                    m_releaser.Result, CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) { m_toRelease = toRelease; }

            /// <summary>
            /// Each Dispose releases one slot, so it must be called exactly once per successful
            /// LockAsync.
            /// </summary>
            public void Dispose()
            {
                m_toRelease.m_semaphore.Release();
            }
        }
    }
}
