using System;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    /// <summary>
    /// Wraps System.Random with a recorded seed, so a logged seed can be passed back in to repeat
    /// the same sequence.
    /// </summary>
    public class SimulationRandom
    {
        public SimulationRandom()
            : this(System.Environment.TickCount)
        {
        }

        public SimulationRandom(Int32 seed)
        {
            this.Seed = seed;

            this.Rand = new Random(Seed);

            UniversalLogger.LogInfo("[SimulationRandom] Seed=" + seed);
        }

        public Int32 Seed { get; private set; }
        public Random Rand { get; set; }

        /// <summary>
        /// NextDouble is in [0,1), so the result is in [min, max); min 2, max 6 and a draw of 0.5
        /// give 4.
        /// </summary>
        public Single Range(Single min, Single max)
        {
            return min + (Single)Rand.NextDouble() * (max - min);
        }
    }

}
