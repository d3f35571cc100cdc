namespace GameCore
{
    /// <summary>
    /// The kind of race the garage starts, and the matchmaking variant of each race scene, so
    /// that players are only matched on the same track.
    /// </summary>
    public static class GameManager
    {
        public enum GameType
        {
            SinglePlayer = 0,
            Multiplayer = 1,
        }

        private static GameType gameType;

        public static void SetGameType(GameType type)
        {
            gameType = type;
        }

        public static GameType GetGameType()
        {
            return gameType;
        }

        public static uint GetTrackVariant(string scene)
        {
            switch (scene)
            {
                case "road1": return 1;
                case "s": return 2;
                case "t1": return 3;
                default: return 0;
            }
        }
    }
}
