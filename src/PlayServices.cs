/*
 * One static client wraps PlayGamesService calls, and each result arrives in a callback that is
 * forwarded to multicast delegate fields screens add and remove listeners on. Both room starts
 * route through the client's OnRoomConnected. A saved-game read fills CloudSave before any
 * listener runs, so cloud-loaded listeners can read its fields; a failed read and a failed write
 * raise the same cloud-failed listeners.
 */
using PlayGames;

public delegate void RoomConnectedHandler(bool success);
public delegate void SavedGameHandler();

/// <summary>
/// The game's client of the Play Games service: sign-in, leaderboard, achievements, the saved game
/// (through CloudSave) and real-time rooms. Results reach the listeners added here.
/// </summary>
public class PlayServices
{
    /// <summary>
    /// Created with the class, so the static room methods and GetClient always share this one
    /// instance.
    /// </summary>
    private static PlayServices client = new PlayServices();

    private RoomConnectedHandler roomConnected;
    private SavedGameHandler cloudLoaded;
    private SavedGameHandler cloudSaved;
    private SavedGameHandler cloudFailed;

    public static PlayServices GetClient()
    {
        return client;
    }

    public static void StartQuickMatch(uint variant)
    {
        // Both room methods pass the variant unchanged; only the flag differs, false for a quick
        // match and true for inviting a friend.
        PlayGamesService.CreateRoom(variant, false, client.OnRoomConnected);
    }

    public static void InviteFriend(uint variant)
    {
        PlayGamesService.CreateRoom(variant, true, client.OnRoomConnected);
    }

    /// <summary>
    /// The silent form passes true to SignIn.
    /// </summary>
    public void Login() { PlayGamesService.SignIn(false); }
    public void SilentLogin() { PlayGamesService.SignIn(true); }
    public bool IsLoggedIn() { return PlayGamesService.IsSignedIn(); }
    public void SignOut() { PlayGamesService.SignOut(); }
    public void ShowLeaderboard() { PlayGamesService.ShowLeaderboard(); }
    public void ShowAchievements() { PlayGamesService.ShowAchievements(); }
    public void LeaveRoom() { PlayGamesService.LeaveRoom(); }

    /// <summary>Reads the saved game into CloudSave, then tells the cloud-loaded or cloud-failed listeners.</summary>
    public void LoadCloudData()
    {
        PlayGamesService.ReadSavedGame((ok, data) =>
        {
            if (ok)
            {
                CloudSave.Read(data);
            }
            // CloudSave changes only on success, so after a failure it still holds the last loaded
            // save.
            Raise(ok ? cloudLoaded : cloudFailed);
        });
    }

    /// <summary>Writes the local cash and owned cars as the saved game.</summary>
    public void SaveToCloud()
    {
        // The cash and owned cars are read when the write is started.
        PlayGamesService.WriteSavedGame(CloudSave.LocalData(), ok => Raise(ok ? cloudSaved : cloudFailed));
    }

    public void AddRoomConnectedListener(RoomConnectedHandler handler) { roomConnected += handler; }
    public void RemoveRoomConnectedListener(RoomConnectedHandler handler) { roomConnected -= handler; }
    public void AddCloudLoadedListener(SavedGameHandler handler) { cloudLoaded += handler; }
    public void RemoveCloudLoadedListener(SavedGameHandler handler) { cloudLoaded -= handler; }
    public void AddCloudSavedListener(SavedGameHandler handler) { cloudSaved += handler; }
    public void RemoveCloudSavedListener(SavedGameHandler handler) { cloudSaved -= handler; }
    public void AddCloudFailedListener(SavedGameHandler handler) { cloudFailed += handler; }
    public void RemoveCloudFailedListener(SavedGameHandler handler) { cloudFailed -= handler; }

    private void OnRoomConnected(bool success)
    {
        if (roomConnected != null)
        {
            roomConnected(success);
        }
    }

    /// <summary>
    /// A delegate with no listeners left is null, hence the check before calling it.
    /// </summary>
    private static void Raise(SavedGameHandler handler)
    {
        if (handler != null)
        {
            handler();
        }
    }
}
