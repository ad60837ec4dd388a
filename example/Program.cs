// The host program: does the engine's part. It loads the first scene layout and runs frames at the engine's pace
// (one 20 ms step per 20 ms of real time), for the number of frames given, or until Ctrl+C.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

EngineLoop.Init(Path.Combine(AppContext.BaseDirectory, "Data"));
SceneManager.LoadScene("InitScene");
int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
bool stop = false;
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
var clock = Stopwatch.StartNew();
for (int i = 0; i < frames && !stop; i++)
{
    EngineLoop.Step();
    int wait = (int)((i + 1) * 20 - clock.ElapsedMilliseconds);
    if (wait > 0)
    {
        Thread.Sleep(wait);
    }
}
