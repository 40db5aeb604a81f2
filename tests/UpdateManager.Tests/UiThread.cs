using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Torlalor.UpdateManager.UpdateProcess;
using Xunit;

namespace UpdateManager.Tests
{
    /// <summary>
    /// An STA thread running a WinForms message loop, as the program's main thread does; the test
    /// runs work on it with Invoke and polls conditions there. Disposing ends the loop.
    /// </summary>
    internal sealed class UiThread : IDisposable
    {
        private readonly Thread _thread;
        private readonly ApplicationContext _context = new ApplicationContext();
        private Form _marshal;

        internal UiThread()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            _thread = new Thread(() =>
            {
                _marshal = new Form();
                IntPtr handle = _marshal.Handle;
                ready.Set();
                Application.Run(_context);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            ready.WaitOne();
        }

        internal T Invoke<T>(Func<T> work)
        {
            return (T)_marshal.Invoke(work);
        }

        internal void Invoke(Action work)
        {
            _marshal.Invoke(work);
        }

        /// <summary>Checks the condition on the UI thread every 50 ms until it holds; fails after the time given.</summary>
        internal void WaitUntil(string what, Func<bool> condition, int seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Invoke(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting until " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Invoke(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form != _marshal).ToList())
                {
                    // A view left open by a failed test still has its repaint thread posting to it.
                    Thread refresh = form is UpdateProcessView ? (Thread)typeof(UpdateProcessView).GetField("_progressBarRefreshThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form) : null;
                    if (refresh != null)
                    {
                        refresh.Abort();
                    }
                    form.Dispose();
                }
                // Mono posts the quit of a loop without a main form to the first UI thread's queue;
                // with one, to this thread's.
                _context.MainForm = _marshal;
                _context.ExitThread();
            });
            _thread.Join(TimeSpan.FromSeconds(10));
        }
    }
}
