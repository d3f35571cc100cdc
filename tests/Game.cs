using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does, on a fresh process state and a PlayerPrefs file of a test's own.</summary>
public static class Game
{
    public static StringWriter output;
    public static string folder;

    /// <summary>
    /// Every static of the game and the engine back to its start, the PlayerPrefs file holding these
    /// "key=value" lines, and the host's garage loaded. keepFolder keeps the last test's files.
    /// </summary>
    public static Host Start(string prefs = "", string remote = "", bool keepFolder = false, bool signedIn = false)
    {
        if (!keepFolder)
        {
            folder = Path.Combine(Path.GetTempPath(), "garage-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "PlayerPrefs.txt"), prefs.Replace(' ', '\n'));
            if (signedIn)
            {
                File.WriteAllText(Path.Combine(folder, "playgames-signedin"), "");
            }
        }
        Type[] types = new[] { typeof(GuiInGarage), typeof(UnityEngine.Object) }.SelectMany(a => a.Assembly.GetTypes())
            .Where(t => !t.IsGenericTypeDefinition).ToArray();
        foreach (FieldInfo field in types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
        {
            if (!field.IsLiteral && !field.IsInitOnly)
            {
                field.SetValue(null, null);
            }
        }
        PlayerPrefs.path = Path.Combine(folder, "PlayerPrefs.txt");
        foreach (Type type in types.Where(t => t.TypeInitializer != null))
        {
            // The static constructor's body is run again; Invoke would skip a type already set up.
            unsafe
            {
                ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
            }
        }
        output = new StringWriter();
        Console.SetOut(output);
        Host host = new Host(remote);
        host.LoadGarage();
        return host;
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public static string Do(this Host host, params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands)
        {
            host.Run(command);
        }
        return output.ToString().Substring(start);
    }

    public static string Prefs()
    {
        return File.ReadAllText(PlayerPrefs.path);
    }

    public static T Private<T>(object target, string name)
    {
        Type type = target as Type ?? target.GetType();
        return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic).GetValue(target as Type == null ? target : null);
    }

    public static GarageCar Car()
    {
        return GarageManager.Instance().GetSelectedCar();
    }
}
