// The host: the loader wakes the plug-ins in plugins/ (config under BepInEx/ beside the host), the game
// boots to the title, and each line of standard input runs on the game's console (see example.txt).
using System;
using System.IO;

var here = AppContext.BaseDirectory;
BepInEx.Bootstrap.Chainloader.Start(Path.Combine(here, "plugins"), here);
StandIn.Game.Boot();
StandIn.Game.RunConsole(Console.In);
