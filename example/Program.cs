using System;
using UnityEngine;

// The start: plays the engine's part for the garage. Options: --remote URL (the remote settings'
// address), --prefs FILE (the PlayerPrefs file).
string remote = "";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--remote")
    {
        remote = args[i + 1];
    }
    else if (args[i] == "--prefs")
    {
        PlayerPrefs.path = args[i + 1];
    }
}
Console.WriteLine("Commands: click NAME | key Escape | key F1 | type TEXT | wait SECONDS | garage;");
Console.WriteLine("in an online race: sync FLAG... ANGLE (꿲 brake light, 꿺 shock warning, 뀀 shock target) | opponent COLOUR NAME | move DX DZ");
Console.WriteLine("PlayerPrefs file: " + PlayerPrefs.path);
Host host = new Host(remote);
host.LoadGarage();
host.Print();
string line;
while (!Application.quit && (line = Console.ReadLine()) != null)
{
    try
    {
        host.Run(line);
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("cannot read \"" + line + "\": " + e.Message);
    }
}
