using System.Diagnostics;

namespace TelreVo
{
    /// <summary>
    /// A shared world clock that keeps track of global time ticks
    /// time is based on system ticks, and set somewhere during logon
    /// </summary>
    /// 
    public class WorldClock
    {
        /// <summary>
        /// The stopwatch is created stopped, so Ticks stays 0 until SetServerTime is called.
        /// </summary>
        public WorldClock()
        {
            Timer = new Stopwatch();
            Ticks = 0;
        }

        /// <summary>
        /// Time in game ticks
        /// </summary>
        public long Ticks { get; private set; }

        /// <summary>
        /// Server time in ticks when client started our tick counter
        /// </summary>
        private long ServerStartTicks { get; set; }

        /// <summary>
        /// Timer initialized when Server time is set
        /// </summary>
        private Stopwatch Timer { get; set; }

        /// <summary>
        /// Set the starting server time
        /// </summary>
        /// <param name="serverTicks"></param>
        public void SetServerTime(long serverTicks)
        {
            ServerStartTicks = serverTicks;
            Ticks = ServerStartTicks;
            // Reset before Start so elapsed time counts from this call; calling it again restarts
            // from the new server time.
            Timer.Reset();
            Timer.Start();
        }

        /// <summary>
        /// Call every time-step
        /// </summary>
        public void Update()
        {
            // Elapsed.Ticks are TimeSpan ticks (100 ns), so serverTicks must use the same unit to
            // stay consistent.
            Ticks = ServerStartTicks + Timer.Elapsed.Ticks;
        }

    }

}
