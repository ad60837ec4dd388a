using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts the engine on the shipped data folder with its own persistent folder, and clears the scene after.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string persistent = Path.Combine(Path.GetTempPath(), "peltaren-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("PELTAREN_PERSISTENT_DATA_PATH", persistent);
            EngineLoop.Init(Path.Combine(AppContext.BaseDirectory, "Data"));
        }

        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        protected static bool RunUntil(Func<bool> done, int frames = 500)
        {
            for (int i = 0; i < frames && !done(); i++)
            {
                EngineLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            if (Directory.Exists(persistent))
            {
                Directory.Delete(persistent, true);
            }
        }
    }
}
