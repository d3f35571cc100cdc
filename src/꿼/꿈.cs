namespace 꿼
{
    /// <summary>
    /// The online opponent's colour name and player name, empty until the connection delivers them.
    /// </summary>
    public static class 꿈
    {
        private static string colorName = "";
        private static string playerName = "";

        public static string 꿙()
        {
            return colorName;
        }

        public static string 뀀()
        {
            return playerName;
        }

        /// <summary>Called by the connection when the opponent's profile arrives.</summary>
        public static void Deliver(string color, string name)
        {
            colorName = color;
            playerName = name;
        }
    }
}
