/*
 * Holds the player's preferences as static properties backed by PlayerPrefs under short numeric
 * string keys. The static constructor sets defaults, fills a skin-to-colour table, and then calls
 * Read, which overwrites each value from PlayerPrefs and merges stored skin colours into the
 * table. After that it makes sure "G6" is in the owned skins. Callers change the properties and
 * call Save, which writes every value through Write and then flushes PlayerPrefs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace 꿼
{
    public static class BookSetting
    {
        #region 常量定义

        /// <summary>
        /// Preference keys are short numeric strings. Read and Write name keys "5", "6" and "7" by
        /// their literals, since what is stored under them differs from these names.
        /// </summary>
        public const string key_bookID = "1";
        /// <summary>
        /// Holds SoundOn, and a stored 1 means sound on, despite the key's name.
        /// </summary>
        public const string key_startWithSoundOff = "2";
        public const string key_fSmoothJoystickVal = "3";
        public const string key_fSteeringAssistVal = "4";
        public const string key_lastroundlasttMatchFinishedTime = "5";
        public const string key_bPlayGuideMusic = "6";
        public const string key_bPlayGuideVoice = "7";
        public const string key_myCarSkin = "8";
        public const string key_MyPlayerName = "9";
        public const string key_bEnableShake = "10";
        public const string key_nRemainFastRefillTimes = "11";
        public const string key_CollectibleIndex = "12";
        public const string key_nLevelPassTimes = "13";
        public const string key_bGPPSMode = "14";
        public const string key_bGPPSEnable = "15";
        public const string key_CarSkins = "16";

        public const float default_fSmoothJoystickVal = 1f;
        public const float default_fSteeringAssistVal = 1f;
        public const bool default_bPlayGuideMusic = true;
        public const bool default_bPlayGuideVoice = true;
        public const bool default_bEnableShake = false;
        /// <summary>
        /// This is the fallback for LastFocusTime in both the static constructor and ReadEx.
        /// </summary>
        public const int default_nLastTimeAppRareTime = 750;
        public const string default_MyCarSkin = "G6";
        public const string default_MyPlayerName = "Player";
        /// <summary>
        /// -1 is the CollectibleIndex used when nothing is stored.
        /// </summary>
        public const int default_CollectibleIndex = -1;
        public const bool default_bGPPSEnable = true;

        // CarSkins
        private static Dictionary<string, string> carSkinColors;

        // 摇杆平滑度
        private static float fSmoothJoystickVal;
        // 转向辅助
        private static float fSteeringAssistVal;
        // 购买的CarSkins
        private static List<string> boughtCarSkins;
        // 单机关卡辅助
        private static List<string> singleLevelAssists;

        // 玩家角色皮肤
        private static string myCarSkin;

        // 修改过的玩家名称
        private static string myPlayerName;

        // 上次返回APP的时间戳
        private static int lastFocusTime;

        // nRemainFastRefillTimes
        private static int nRemainFastRefillTimes;

        // 单机地图的第几关已经完成了
        private static int nLevelPassTimes;

        // CollectibleIndex
        private static int collectibleIndex;

        // 单机mode是否开声音
        private static bool bSoundOn;

        // GPPS模式
        private static bool bGPPSMode;

        // 是否允许震动
        private static bool bEnableShake;

        // 是否允许GPPS检测
        private static bool bGPPSEnable;

        #endregion

        #region 构造函数
        /// <summary>
        /// The order matters. The table is built before Read so stored entries can override
        /// built-in ones, and the "G6" check comes after Read because Read replaces BoughtCarSkins.
        /// </summary>
        static BookSetting()
        {
            SmoothJoystickVal = default_fSmoothJoystickVal;
            SteeringAssistVal = default_fSteeringAssistVal;
            SoundOn = true;
            GPPSMode = false;
            LastFocusTime = default_nLastTimeAppRareTime;
            MyCarSkin = default_MyCarSkin;
            MyPlayerName = default_MyPlayerName;
            EnableShake = true;
            GPPSEnable = default_bGPPSEnable;
            RemainFastRefillTimes = 0;
            LevelPassTimes = 0;
            CollectibleIndex = default_CollectibleIndex;

            BoughtCarSkins = new List<string>();
            SingleLevelAssists = new List<string>();

            carSkinColors = new Dictionary<string, string>();

            // Dictionary.Add throws ArgumentException on a duplicate key, so each built-in skin
            // may appear only once here; later updates go through AddToDictionary.
            carSkinColors.Add("G6", "white");
            carSkinColors.Add("CV6", "blue");
            carSkinColors.Add("BRZ", "blue");
            carSkinColors.Add("STI", "blue2");
            carSkinColors.Add("L", "red");
            carSkinColors.Add("MUSCLE", "red");
            carSkinColors.Add("MGT", "blue");
            carSkinColors.Add("m3", "white");
            carSkinColors.Add("R", "red");
            carSkinColors.Add("P", "yellow");
            carSkinColors.Add("V", "black");

            Read();
            // Keeps "G6", which is also the default car skin, owned even on a first launch with
            // nothing stored.
            if (!BoughtCarSkins.Contains("G6"))
            {
                BoughtCarSkins.Add("G6");
            }
        }
        #endregion
        #region 属性
        /// <summary>
        /// Empty on purpose: calling any static member runs the static constructor, so this lets
        /// callers load the settings at a chosen moment.
        /// </summary>
        public static void Init()
        {
        }
        // Properties
        public static float SmoothJoystickVal
        {
            get { return fSmoothJoystickVal; }
            set { fSmoothJoystickVal = value; }
        }
        public static float SteeringAssistVal
        {
            get { return fSteeringAssistVal; }
            set { fSteeringAssistVal = value; }
        }

        public static List<string> BoughtCarSkins
        {
            get { return boughtCarSkins; }
            set { boughtCarSkins = value; }
        }
        public static List<string> SingleLevelAssists
        {
            get { return singleLevelAssists; }
            set { singleLevelAssists = value; }
        }
        public static string MyCarSkin
        {
            get { return myCarSkin; }
            set { myCarSkin = value; }
        }
        public static string MyPlayerName
        {
            get { return myPlayerName; }
            set { myPlayerName = value; }
        }
        public static int LastFocusTime
        {
            get { return lastFocusTime; }
            set { lastFocusTime = value; }
        }
        public static int RemainFastRefillTimes
        {
            get { return nRemainFastRefillTimes; }
            set { nRemainFastRefillTimes = value; }
        }

        public static int LevelPassTimes
        {
            get { return nLevelPassTimes; }
            set { nLevelPassTimes = value; }
        }
        public static int CollectibleIndex
        {
            get { return collectibleIndex; }
            set { collectibleIndex = value; }
        }

        public static bool SoundOn
        {
            get { return bSoundOn; }
            set { bSoundOn = value; }
        }
        public static bool GPPSMode
        {
            get { return bGPPSMode; }
            set { bGPPSMode = value; }
        }
        public static bool EnableShake
        {
            get { return bEnableShake; }
            set { bEnableShake = value; }
        }
        public static bool GPPSEnable
        {
            get { return bGPPSEnable; }
            set { bGPPSEnable = value; }
        }

        #endregion

        #region 函数

        /// <summary>
        /// Works as an upsert. AddToDictionary("G6", "red") changes G6 from white to red, and an
        /// unknown skin is added.
        /// </summary>
        public static void AddToDictionary(string skin, string color)
        {
            if (carSkinColors.ContainsKey(skin))
            {
                carSkinColors[skin] = color;
            }
            else
            {
                carSkinColors.Add(skin, color);
            }
        }
        /// <summary>
        /// An unknown skin gives "white"; a null skin makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static string GetCarSkinColor(string skin)
        {
            if (carSkinColors.ContainsKey(skin))
            {
                return carSkinColors[skin];
            }
            else
            {
                return "white";
            }
        }

        // 记录然后保存
        public static void Save()
        {
            Write();

            PlayerPrefs.Save();
        }

        private static void Read()
        {
            ReadEx();
        }
        private static void ReadEx()
        {
            int bookID = 꿞.꿼(PlayerPrefs.GetString(key_bookID), 41);

            // Each stored string is passed to 꿞.꿼 with a fallback, and the fallback's type (float,
            // int or string) picks which overload is used.
            SmoothJoystickVal = 꿞.꿼(PlayerPrefs.GetString(key_fSmoothJoystickVal), default_fSmoothJoystickVal);

            SteeringAssistVal = 꿞.꿼(PlayerPrefs.GetString(key_fSteeringAssistVal), default_fSteeringAssistVal);

            // Both lists are read from the literal keys "6" and "7", matching what Write stores.
            BoughtCarSkins = 꿞.꿲(PlayerPrefs.GetString("6")); // BoughtCarSkins

            SingleLevelAssists = 꿞.꿲(PlayerPrefs.GetString("7")); // SingleLevelAssists

            // Stored colours are merged into the table by key rather than replacing it, so
            // built-in skins missing from storage keep their colours.
            ReadDictionaryFromStr(PlayerPrefs.GetString(key_CarSkins));

            MyCarSkin = 꿞.꿼(PlayerPrefs.GetString(key_myCarSkin), default_MyCarSkin);

            MyPlayerName = 꿞.꿼(PlayerPrefs.GetString(key_MyPlayerName), default_MyPlayerName);

            LastFocusTime = 꿞.꿼(PlayerPrefs.GetString("5"), default_nLastTimeAppRareTime); // lastFocusTime

            RemainFastRefillTimes = 꿞.꿼(PlayerPrefs.GetString(key_nRemainFastRefillTimes), 0);

            LevelPassTimes = 꿞.꿼(PlayerPrefs.GetString(key_nLevelPassTimes), 0);

            CollectibleIndex = 꿞.꿼(PlayerPrefs.GetString(key_CollectibleIndex), default_CollectibleIndex);

            // Bools are stored as ints, and only 1 reads as true. A fallback of 1 makes SoundOn,
            // EnableShake and GPPSEnable true when nothing is stored; GPPSMode falls back to
            // false.
            SoundOn = 꿞.꿼(PlayerPrefs.GetString(key_startWithSoundOff), 1) == 1;

            GPPSMode = 꿞.꿼(PlayerPrefs.GetString(key_bGPPSMode), 0) == 1;

            EnableShake = 꿞.꿼(PlayerPrefs.GetString(key_bEnableShake), 1) == 1;

            GPPSEnable = 꿞.꿼(PlayerPrefs.GetString(key_bGPPSEnable), 1) == 1;
        }

        /// <summary>
        /// Each entry is split on "=" with empty parts dropped, and entries with fewer than two
        /// parts are skipped. "m3=blue" maps m3 to blue, "=red" leaves only "red" and is skipped,
        /// and "a=b=c" maps a to b, ignoring c.
        /// </summary>
        public static void ReadDictionaryFromStr(string str)
        {
            foreach (string text in 꿞.꿲(str))
            {
                string[] array = text.Split(new string[]
                {
                    "="
                }, StringSplitOptions.RemoveEmptyEntries);
                if (array != null && array.Length >= 2)
                {
                    AddToDictionary(array[0], array[1]);
                }
            }
        }

        /// <summary>
        /// Builds "key=value" strings, the same form ReadDictionaryFromStr splits on, so a key or
        /// value that contains "=" reads back split at that sign.
        /// </summary>
        public static string SaveDictionaryToStr()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, string> keyValuePair in carSkinColors)
            {
                list.Add(string.Format("{0}={1}", keyValuePair.Key, keyValuePair.Value));
            }
            return 꿞.꿼(list);
        }

        private static void Write()
        {
            PlayerPrefs.SetString(key_bookID, 꿞.꿼(41));
            PlayerPrefs.SetString(key_fSmoothJoystickVal, 꿞.꿼(SmoothJoystickVal));
            PlayerPrefs.SetString(key_fSteeringAssistVal, 꿞.꿼(SteeringAssistVal));
            // These use the same literal keys as ReadEx, "6" and "7".
            PlayerPrefs.SetString("6", 꿞.꿼(BoughtCarSkins));
            PlayerPrefs.SetString("7", 꿞.꿼(SingleLevelAssists));
            PlayerPrefs.SetString(key_CarSkins, SaveDictionaryToStr());
            PlayerPrefs.SetString(key_myCarSkin, 꿞.꿼(MyCarSkin));
            PlayerPrefs.SetString(key_MyPlayerName, 꿞.꿼(MyPlayerName));
            // LastFocusTime goes under the literal key "5", the same one ReadEx reads.
            PlayerPrefs.SetString("5", 꿞.꿼(LastFocusTime));
            PlayerPrefs.SetString(key_nRemainFastRefillTimes, 꿞.꿼(RemainFastRefillTimes));
            PlayerPrefs.SetString(key_nLevelPassTimes, 꿞.꿼(LevelPassTimes));
            PlayerPrefs.SetString(key_CollectibleIndex, 꿞.꿼(CollectibleIndex));
            // Bools are written as 1 or 0 to match the == 1 test in ReadEx.
            PlayerPrefs.SetString(key_startWithSoundOff, 꿞.꿼(SoundOn ? 1 : 0));
            PlayerPrefs.SetString(key_bGPPSMode, 꿞.꿼(GPPSMode ? 1 : 0));
            PlayerPrefs.SetString(key_bEnableShake, 꿞.꿼(EnableShake ? 1 : 0));
            PlayerPrefs.SetString(key_bGPPSEnable, 꿞.꿼(GPPSEnable ? 1 : 0));
        }
        #endregion
    }
}
