// Stand-in for System.Windows.Forms.Timer, compiled into SantaKey.exe where it is not built on
// Windows; being in the program's own source, it takes the place of Mono's for FormMain. Mono's
// timer ticks only once the main form has loaded, and FormMain keeps itself hidden, so it never
// loads there; on Windows its timers tick all the same. This one raises Tick every Interval ms on
// the thread that started it, through that thread's SynchronizationContext.
namespace System.Windows.Forms
{
    public class Timer : IDisposable
    {
        private global::System.Threading.Timer? timer;

        public int Interval { get; set; } = 100;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            SynchronizationContext context = SynchronizationContext.Current;
            global::System.Threading.Timer? started = null;
            started = new global::System.Threading.Timer(_ => context.Post(__ =>
            {
                // A tick that was queued before Stop is dropped.
                if (timer == started)
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
            }, null), null, Interval, Interval);
            timer = started;
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
