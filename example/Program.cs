// The host program: does the engine's part. It loads the first scene layout and runs frames.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

EngineLoop.Init(Path.Combine(AppContext.BaseDirectory, "Data"));
SceneManager.LoadScene("InitScene");
EngineLoop.Run(args.Length > 0 ? int.Parse(args[0]) : 3000);
