// The host's part, as the game and BepInEx would do it: lays out a BepInEx folder, loads the built
// plug-in through the loader stand-in, starts the game stand-in's world and runs frames.
// Pass -nographics to start as a dedicated server would (no textures or icons).
using System;
using System.IO;
using BepInEx.Bootstrap;
using UnityEngine;

World.Reset();
Engine.NoGraphics = Array.IndexOf(args, "-nographics") >= 0;

Chainloader.Initialize(Path.Combine(AppContext.BaseDirectory, "game"));
string pluginDir = Path.Combine(BepInEx.Paths.PluginPath, "TheHeadlessWanderer");
Directory.CreateDirectory(pluginDir);
File.Copy(Path.Combine(AppContext.BaseDirectory, "TheHeadlessWanderer.dll"), Path.Combine(pluginDir, "TheHeadlessWanderer.dll"), true);
Chainloader.Start();

// The main menu runs while the plug-in's sounds load (bounded), then the world starts.
for (int frame = 0; frame < 600 && Resources.FindObjectsOfTypeAll<AudioClip>().Length < 5; frame++)
{
    Engine.RunFrame();
}

World.Start();
for (int frame = 0; frame < 60; frame++)
{
    Engine.RunFrame();
}
return 0;
