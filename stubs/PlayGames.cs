// Stand-in for the Play Games service: sign-in, leaderboard and achievements (it says it shows them),
// one saved game and real-time rooms. It keeps its state in files beside the PlayerPrefs file.
// Saved games and rooms answer after a little game time, as the service answers over the network.
using System;
using System.IO;
using UnityEngine;

namespace PlayGames
{
    public static class PlayGamesService
    {
        /// <summary>Set by a test: saved games and rooms report failure.</summary>
        public static bool failing;

        private static bool signedIn;
        private static bool roomOpen;

        private static string StateFile(string name)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(PlayerPrefs.path));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Interactive: signs the player in. Silent: signs in only a player who signed in before and
        /// has not signed out since.
        /// </summary>
        public static void SignIn(bool silent)
        {
            signedIn = !silent || File.Exists(StateFile("playgames-signedin"));
            if (signedIn)
            {
                File.WriteAllText(StateFile("playgames-signedin"), "signed in\n");
            }
            Console.WriteLine("[play games] " + (silent ? "silent sign-in: " : "sign-in: ") + (signedIn ? "signed in" : "not signed in"));
        }

        public static bool IsSignedIn() { return signedIn; }

        public static void SignOut()
        {
            signedIn = false;
            File.Delete(StateFile("playgames-signedin"));
            Console.WriteLine("[play games] signed out");
        }

        public static void ShowLeaderboard() { Console.WriteLine("[play games] leaderboard shown"); }
        public static void ShowAchievements() { Console.WriteLine("[play games] achievements shown"); }

        /// <summary>Hands on the saved game's text ("" when none was saved), or reports failure.</summary>
        public static void ReadSavedGame(Action<bool, string> done)
        {
            Console.WriteLine("[play games] reading the saved game");
            PlayerLoop.After(0.5f, () =>
            {
                bool ok = signedIn && !failing;
                string file = StateFile("playgames-savedgame");
                done(ok, ok && File.Exists(file) ? File.ReadAllText(file) : "");
            });
        }

        public static void WriteSavedGame(string data, Action<bool> done)
        {
            PlayerLoop.After(0.5f, () =>
            {
                bool ok = signedIn && !failing;
                if (ok)
                {
                    File.WriteAllText(StateFile("playgames-savedgame"), data);
                }
                Console.WriteLine("[play games] cloud save " + (ok ? "written" : "failed"));
                done(ok);
            });
        }

        /// <summary>
        /// Matchmaking for a quick match or an invited friend: after a second the room connects, or
        /// fails when failing is set or the room was left meanwhile.
        /// </summary>
        public static void CreateRoom(uint variant, bool invitation, Action<bool> connected)
        {
            roomOpen = true;
            Console.WriteLine("[play games] " + (invitation ? "inviting a friend" : "quick match") + ", variant " + variant);
            PlayerLoop.After(1f, () =>
            {
                bool ok = signedIn && roomOpen && !failing;
                Console.WriteLine("[play games] room " + (ok ? "connected" : "failed"));
                connected(ok);
            });
        }

        public static void LeaveRoom()
        {
            roomOpen = false;
            Console.WriteLine("[play games] left the room");
        }
    }
}
