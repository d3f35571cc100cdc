/*
 * Runs the garage menu scene, where the player picks a car, buys upgrades, cars and paint, changes
 * options and starts a race. Start attaches handlers to the scene's buttons and registers for ad,
 * cloud save and room events. A GameStates value, plus a stack of earlier states, decides which
 * panels are visible. Actions that spend cash or overwrite data first open a popup and record the
 * pending action in popupAction, upType or cloudPopupAction; the OK or Yes handler then applies
 * it. Player progress is read and written through GlobalData, and UpdateMenuState redraws cash,
 * prices and stat bars after each change.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.Advertisements;
using ChartboostSDK;
using GameCore;

/// <summary>
/// Each click handler below receives a bool and does nothing when it is false, so only the true
/// call of a click has any effect.
/// </summary>
public class GuiInGarage : MonoBehaviour 
{
	public const string rewardedVideoZone = "rewardedVideoZone";

    #region Elements
    /// <summary>
    /// Shown by LoadScene once an asynchronous scene load has started.
    /// </summary>
    public GameObject loadingScreen;
    public UISprite nextButton;
    public UILabel nextButtonLabel;
    /// <summary>
    /// The indicator and bar are hidden on the first Update and shown again by LoadScene; while a
    /// load runs, Update moves and resizes them from the load progress.
    /// </summary>
    public UISprite loadingIndicator;
    public UISprite loadingBar;
    /// <summary>
    /// Refreshed from GlobalData each time UpdateMenuState runs.
    /// </summary>
    public UILabel CashValue;
    public UISprite cashIcon;
    public UISprite backButtonIcon;
    public UISprite backButton;
    public UILabel backButtonLabel;
    public UISprite optionsButton;
    public UISprite savedGamesButton;
    public UISprite leaderboardButton;
    public UISprite achievementsButton;
    public GameObject menuButtons;
    public UILabel titleLabel;

    public UISprite CarLeftButton;
    public UISprite CarRightButton;

    /// <summary>
    /// Visible only while the selected car is locked, and hidden while the buy confirmation is
    /// open.
    /// </summary>
    public UISprite carBuyPanel;
    public UISprite CarBuyButton;
    public UILabel CarBuyPrice;

    public UISprite colorsButton;

    /// <summary>
    /// Each stat uses the same four widgets. The Bar's width is the car's current value times the
    /// width of its parent track. The Current marker sits at the base value. The clickable button's
    /// tint shows whether the next upgrade is affordable. The label shows that upgrade's price.
    /// </summary>
    public UISprite SpeedBar;
    public UISprite SpeedCurrent;
    public UISprite Speed;
    public UILabel SpeedUpgradeValue;

    public UISprite HandlingBar;
    public UISprite HandlingCurrent;
    public UISprite Handling;
    public UILabel HandlingUpgradeValue;

    public UISprite BrakingBar;
    public UISprite BrakingCurrent;
    public UISprite Braking;
    public UILabel BrakingUpgradeValue;

    public UISprite NitroBar;
    public UISprite NitroCurrent;
    public UISprite Nitro;
    public UILabel NitroUpgradeValue;

    public GameObject carStatsPanel;

    /// <summary>
    /// One popup serves both upgrade and car purchase confirmations; popupAction tells
    /// OnOkUpgradePopupClicked which one to apply.
    /// </summary>
    public GameObject upgradePopup;
    public UILabel upgradePopupTitle;
    public UILabel upgradePopupText;
    public GameObject upgradePopupOkButton;
    public GameObject upgradePopupCancelButton;

    /// <summary>
    /// Also used as a general message box for warnings, rewards and cloud status messages, so its
    /// title and text are set before each showing.
    /// </summary>
    public GameObject errorPopup;
    public UILabel errorPopupTitle;
    public UILabel errorPopupText;
    public GameObject errorPopupOkButton;

    public GameObject quitPopup;
    public GameObject quitPopupYesButton;
    public GameObject quitPopupNoButton;
    public GameObject quitPopupRateButton;

    public GameObject promoBonusPopup;
    public GameObject promoBonusPopupOkButton;
    public GameObject promoBonusPopupCancelButton;

    public GameObject promoPopup;
    public GameObject promoPopupOkButton;
    public GameObject promoPopupCancelButton;

    public GameObject optionsPopup;
    public UISprite qualityButton;
    public UILabel qualityLabel;
    public UISprite soundButton;
    public UILabel soundLabel;
    public UISprite controlButton;
    public UILabel controlLabel;
    public UISprite optionsPopupOkButton;

    /// <summary>
    /// Lists cash and car counts side by side for the local save and the cloud save, so the player
    /// can pick which one to keep.
    /// </summary>
    public GameObject cloudPopup;
    public UISprite cloudPopupSaveButton;
    public UISprite cloudPopupLoadButton;
    public UISprite cloudPopupCancelButton;
    public UILabel localCashLabel;
    public UILabel localCarsLabel;
    public UILabel cloudCashLabel;
    public UILabel cloudCarsLabel;

    /// <summary>
    /// Asks before overwriting data; cloudPopupAction records whether Yes saves to the cloud or
    /// loads from it.
    /// </summary>
    public GameObject confirmPopup;
    public UISprite confirmPopupYesButton;
    public UISprite confirmPopupNoButton;
    public UILabel confirmPopupText;

    public GameObject gameModes;
    public UISprite singlePlayerButton;
    public UISprite multiplayerButton;

    /// <summary>
    /// The chosen track is held only in the buttons' tint; OnSelectCar compares track1Button.color
    /// and track2Button.color with green.
    /// </summary>
    public GameObject trackSelection;
    public UISprite track1Button;
    public UISprite track2Button;

    public GameObject settingSelection;
    public UISprite setting1Button;
    public UISprite setting2Button;
    public UISprite setting3Button;

    public GameObject multiplayerModes;
    public UISprite quickMatchButton;
    public UISprite inviteFriendButton;

    /// <summary>
    /// Shown during matchmaking. The connection-failed message replaces the spinner when
    /// OnRoomConnected reports a failure.
    /// </summary>
    public GameObject waitingPanel;
    public UILabel waitingLabel;
    public GameObject connectionFailedMessage;
    public GameObject waitingSpinner;

    /// <summary>
    /// colorButtonTemplate becomes the first colour button, and CreateColorButtons clones it for
    /// each remaining colour.
    /// </summary>
    public GameObject colors;
    public UISprite colorButtonTemplate;
    public UISprite OkColorButton;
    public UISprite CancelColorButton;

    public UISprite signInButton;
    public GameObject promoBonusButton;
    public GameObject promoButton;
    /// <summary>
    /// Optional; PlayBuySound skips playback when no clip is assigned.
    /// </summary>
    public AudioClip buySound;
    public GameObject nicknameButton;
    public UILabel nicknameLabel;
    /// <summary>
    /// Its response is read as semicolon-separated numbers by DownloadRemoteVariables.
    /// </summary>
    public string remoteVariablesUrl;
    #endregion

    #region State
    /// <summary>
    /// Null until LoadScene starts a load; once it is set, Update drives the loading bar and
    /// ignores the Escape and F1 keys.
    /// </summary>
    private UnityEngine.AsyncOperation loadingProgress;

    /// <summary>
    /// Its result callback is RewardResult, which grants cash when an ad runs to the end.
    /// </summary>
    private ShowOptions adOptions;

    /// <summary>
    /// The action that the upgrade popup's OK button applies; CloseUpgradePopup resets it to None.
    /// </summary>
    private EnPopupType popupAction;
    /// <summary>
    /// The upgrade key from UpgradeManager.TryGetUpgrade that is waiting for confirmation; it is
    /// null when no upgrade is pending.
    /// </summary>
    private string upType;

    /// <summary>
    /// Set by the Save or Load button in the cloud popup before the confirmation popup appears.
    /// </summary>
    private enCloudPopupActionType cloudPopupAction;

    /// <summary>
    /// Handle to an open on-screen keyboard, polled in Update and set back to null once its text
    /// has been applied.
    /// </summary>
    private TouchScreenKeyboard  usernameInput;

    /// <summary>
    /// Colour previewed in the colour popup. It is null until the player picks one, and the OK
    /// button ignores a null selection.
    /// </summary>
    private CarColor selectedCarColor;

    /// <summary>
    /// The menu screen now shown; it is updated at the end of SetGameState.
    /// </summary>
    private GameStates gameState;

    /// <summary>
    /// States to return to on back. SetGameState pushes the current state when its push argument is
    /// true, and OnPopupBackButtonPressed pops it.
    /// </summary>
    private Stack<GameStates> previousState;

    /// <summary>
    /// Defaults to QuickMatch, the enum's zero value, until the player picks a mode.
    /// </summary>
    private MultiplayerType multiplayerType;

    /// <summary>
    /// Starts at 0, which makes Start offer the plain promo instead of the bonus one. It is static,
    /// so a value downloaded in one visit to the scene still holds the next time the scene starts.
    /// </summary>
    private static float promoBonusChance;

    /// <summary>
    /// Makes the first Update run a one-time setup before the per-frame work.
    /// </summary>
    private bool initialCall = true;

    /// <summary>
    /// Affordability tints, green when the player can pay and red when not, both at alpha 192 of
    /// 255.
    /// </summary>
    private Color greenColor = new Color32(157, 255, 0, 192);
    private Color redColor = new Color32(255, 0, 0, 192);

    /// <summary>
    /// Scene name passed to LoadSceneAsync; each caller sets it before calling LoadScene.
    /// </summary>
    private string currentScene = "t1";

    /// <summary>
    /// Holds the first value of the remote variables response when it parses as a float.
    /// </summary>
    private static float remoteSetting = 0.1f;
    #endregion

    #region MonoBehaviour API
    void Start() 
    { 
        // Created before the first SetGameState call; that call passes push false, so the stack
        // starts empty.
        previousState = new Stack<GameStates>();

        // GetComponent returns null when a widget has no GuiEventForwarder, and the call on it
        // then throws, which aborts the rest of Start.
        nextButton.GetComponent<GuiEventForwarder>().AddClickListener(OnNextButtonClicked);
        CarLeftButton.GetComponent<GuiEventForwarder>().AddClickListener(OnCarLeftButtonClicked);
        CarRightButton.GetComponent<GuiEventForwarder>().AddClickListener(OnCarRightButtonClicked);
        backButton.GetComponent<GuiEventForwarder>().AddClickListener(OnBackButtonClicked);
        optionsButton.GetComponent<GuiEventForwarder>().AddClickListener(OnOptionsButtonClicked);
        savedGamesButton.GetComponent<GuiEventForwarder>().AddClickListener(OnSavedGamesButtonClicked);
        leaderboardButton.GetComponent<GuiEventForwarder>().AddClickListener(OnLeaderboardButtonClicked);
        achievementsButton.GetComponent<GuiEventForwarder>().AddClickListener(OnAchievementsButtonClicked);

        Speed.GetComponent<GuiEventForwarder>().AddClickListener(OnSpeedClicked);
        Handling.GetComponent<GuiEventForwarder>().AddClickListener(OnHandlingClicked);
        Braking.GetComponent<GuiEventForwarder>().AddClickListener(OnBrakingClicked);
        Nitro.GetComponent<GuiEventForwarder>().AddClickListener(OnNitroClicked);
        CarBuyButton.GetComponent<GuiEventForwarder>().AddClickListener(OnCarBuyClicked);
        colorsButton.GetComponent<GuiEventForwarder>().AddClickListener(OnColorsClicked);

        upgradePopupOkButton.GetComponent<GuiEventForwarder>().AddClickListener(OnOkUpgradePopupClicked);
        upgradePopupCancelButton.GetComponent<GuiEventForwarder>().AddClickListener(OnCancelUpgradePopupClicked);
        errorPopupOkButton.GetComponent<GuiEventForwarder>().AddClickListener(OnOkErrorPopupClicked);
        quitPopupNoButton.GetComponent<GuiEventForwarder>().AddClickListener(OnQuitNoClicked);
        quitPopupYesButton.GetComponent<GuiEventForwarder>().AddClickListener(OnQuitYesClicked);
        quitPopupRateButton.GetComponent<GuiEventForwarder>().AddClickListener(OnRateClicked);

        promoBonusButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoBonusButtonClicked);
        promoBonusPopupOkButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoBonusOkClicked);
        promoBonusPopupCancelButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoBonusCancelClicked);
        promoButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoButtonClicked);
        promoPopupOkButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoOkClicked);
        promoPopupCancelButton.GetComponent<GuiEventForwarder>().AddClickListener(OnPromoCancelClicked);

        qualityButton.GetComponent<GuiEventForwarder>().AddClickListener(OnQualityClicked);
        soundButton.GetComponent<GuiEventForwarder>().AddClickListener(OnSoundClicked);
        controlButton.GetComponent<GuiEventForwarder>().AddClickListener(OnControlClicked);
        optionsPopupOkButton.GetComponent<GuiEventForwarder>().AddClickListener(OnOptionsOkClicked);

        cloudPopupSaveButton.GetComponent<GuiEventForwarder>().AddClickListener(OnClickCloudSaveButton);
        cloudPopupLoadButton.GetComponent<GuiEventForwarder>().AddClickListener(OnClickCloudLoadButton);
        cloudPopupCancelButton.GetComponent<GuiEventForwarder>().AddClickListener(OnClickCloudCancelButton);
        confirmPopupYesButton.GetComponent<GuiEventForwarder>().AddClickListener(OnConfirmYesClicked);
        confirmPopupNoButton.GetComponent<GuiEventForwarder>().AddClickListener(OnConfirmNoClicked);

        singlePlayerButton.GetComponent<GuiEventForwarder>().AddClickListener(OnSinglePlayerClicked);
        multiplayerButton.GetComponent<GuiEventForwarder>().AddClickListener(OnMultiplayerClicked);
        track1Button.GetComponent<GuiEventForwarder>().AddClickListener(OnTrack1Clicked);
        track2Button.GetComponent<GuiEventForwarder>().AddClickListener(OnTrack2Clicked);
        setting1Button.GetComponent<GuiEventForwarder>().AddClickListener(OnSetting1Clicked);
        setting2Button.GetComponent<GuiEventForwarder>().AddClickListener(OnSetting2Clicked);
        setting3Button.GetComponent<GuiEventForwarder>().AddClickListener(OnSetting3Clicked);
        quickMatchButton.GetComponent<GuiEventForwarder>().AddClickListener(OnQuickMatchClicked);
        inviteFriendButton.GetComponent<GuiEventForwarder>().AddClickListener(OnInviteFriendClicked);

        signInButton.GetComponent<GuiEventForwarder>().AddClickListener(OnSignInClicked);
        nicknameButton.GetComponent<GuiEventForwarder>().AddClickListener(OnNicknameClicked);

        // Builds the colour grid now, so the colour popup is complete the first time it opens.
        CreateColorButtons();

		AdmobHandler.Initialize();

        // A stored volume above 0.5 counts as sound on. AudioListener.volume is only ever set to 0
        // or 1, with the same threshold used by UpdateSoundLabel and OnSoundClicked.
        if (GlobalData.GetSoundVolume() > 0.5f)
        {
            AudioListener.volume = 1;
        }
        else
        {
            AudioListener.volume = 0;
        }

        // Opens on the car selection screen without pushing, so back there shows the quit popup
        // rather than popping a state.
        SetGameState(GameStates.GarageMenu, false);

        // Single player is the default until the player picks multiplayer in the mode screen.
        GameManager.SetGameType(GameManager.GameType.SinglePlayer);

        // With no Play Services client, the listeners, the login and the first-run setup below are
        // all skipped, and the first-run flag stays set.
        if (PlayServices.GetClient() != null)
        {
            // Each registration here has a matching removal in OnDestroy.
            PlayServices.GetClient().AddRoomConnectedListener(new RoomConnectedHandler(OnRoomConnected));
            PlayServices.GetClient().AddCloudLoadedListener(new SavedGameHandler(OnCloudDataLoaded));
            PlayServices.GetClient().AddCloudSavedListener(new SavedGameHandler(OnCloudSaved));
            PlayServices.GetClient().AddCloudFailedListener(new SavedGameHandler(OnCloudFailed));

            // First run only: an interactive login, then a quality default from screen height; for
            // example, 1080 pixels tall gives high quality and 720 gives low. The cleared flag is
            // saved, so later starts use SilentLogin.
            if (GlobalData.IsFirstRun())
            {
                PlayServices.GetClient().Login();
                GlobalData.SetFirstRun(false);

                if (Screen.height > 1000)
                {
                    GlobalData.SetHighQuality(true);
                }
                else
                {
                    GlobalData.SetHighQuality(false);
                }

                GlobalData.SaveState();
            }
            else
            {
                PlayServices.GetClient().SilentLogin();
            }
        }

        UpdateSoundLabel();
        UpdateQualityLabel();
        UpdateControlLabel();

        nicknameLabel.text = GlobalData.GetPlayerName();

        // GarageManager.InGarage() controls two things here: when true, the remote variables are
        // downloaded; when false, the promo check below runs. The flag is cleared at the end of
        // Start after both have read it.
        if (GarageManager.InGarage())
        {
            StartCoroutine(DownloadRemoteVariables());
        }

        // Caches a Chartboost interstitial and a rewarded video at their locations ahead of time,
        // so they can be shown later without waiting.
        Chartboost.cacheInterstitial(CBLocation.HomeScreen);
		Chartboost.cacheRewardedVideo(CBLocation.GameOver);

        // The second argument is Unity Ads' test mode flag; false requests live ads.
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);

        // A finished ad reaches RewardResult through this callback.
        adOptions = new ShowOptions();
        adOptions.resultCallback = RewardResult;

        // AdColony reward results go to OnAdColony; OnDestroy unsubscribes it again.
        AdColonyHandler.v4vcResult += OnAdColony;

        backButtonIcon.gameObject.SetActive(false);

		// Keeps the sign-in sprite in step with the login state for the life of this object.
		StartCoroutine(UpdateSignInButton());
        
        // Runs only while the promo is not done. If a bonus chance has been downloaded, the bonus
        // button appears with that probability. For example, with a chance of 0.25, a roll of 0.1
        // shows it and a roll of 0.6 does not. Otherwise the plain promo button appears. Both
        // require at least 5000 cash.
        if (!GlobalData.IsPromoDone() && !GarageManager.InGarage())
        {
            if (GuiInGarage.promoBonusChance > 0)
            {
                float r = UnityEngine.Random.Range(0f, 1f);
                if (r < GuiInGarage.promoBonusChance && GlobalData.GetCash() >= 5000)
                {
                    promoBonusButton.SetActive(true);
                }
            }
            else
            {
                if (GlobalData.GetCash() >= 5000)
                {
                    promoButton.SetActive(true);
                }
            }
        }
        GarageManager.SetInGarage(false);
    }

    void OnDestroy()
    {
        if (PlayServices.GetClient() != null)
        {
            // A delegate built again from the same method and instance compares equal to the one
            // added in Start, so each removal can match its earlier registration.
            PlayServices.GetClient().RemoveRoomConnectedListener(new RoomConnectedHandler(OnRoomConnected));
            PlayServices.GetClient().RemoveCloudLoadedListener(new SavedGameHandler(OnCloudDataLoaded));
            PlayServices.GetClient().RemoveCloudSavedListener(new SavedGameHandler(OnCloudSaved));
            PlayServices.GetClient().RemoveCloudFailedListener(new SavedGameHandler(OnCloudFailed));
        }

        AdColonyHandler.v4vcResult -= OnAdColony;
    }

    /// <summary>
    /// Lays out one button per colour, left to right in rows, starting at y 73. For example, with a
    /// 600 wide panel and a 40 wide button, x starts at -300 + 48 = -252 and steps by 60. A row
    /// ends once x passes 280, so nine buttons fit (-252 to 228), and the next row starts 60 lower
    /// at y 13.
    /// </summary>
    void CreateColorButtons()
    {
        CancelColorButton.GetComponent<GuiEventForwarder>().AddClickListener(OnCancelColorSelection);
        OkColorButton.GetComponent<GuiEventForwarder>().AddClickListener(OnOkColorSelection);
        Transform colorsParent = colorButtonTemplate.transform.parent;
        UIWidget colorsWidget = colorsParent.GetComponent<UIWidget>();
        bool first = true;
        float x = -colorsWidget.width / 2 + colorButtonTemplate.width * 1.2f;
        float y = 73.0f;
        float x1 = x; 
        float y1 = y;
        foreach (CarColor item in UpgradeManager.Instance().colors)
        {
            ColorUIButton button = null;
            if(first)
            {
                // The template itself becomes the first button, so the number of buttons equals
                // the number of colours.
                button = colorButtonTemplate.GetComponent<ColorUIButton>();
                first = false;
            }
            else
            {
                GameObject newButton = Instantiate<GameObject>(colorButtonTemplate.gameObject);
                button = newButton.GetComponent<ColorUIButton>();
                // Setting transform.parent keeps world values, so local scale and rotation are
                // copied from the template afterwards, and local position is set below.
                button.transform.parent = colorsParent;
                button.transform.localScale = colorButtonTemplate.transform.localScale;
                button.transform.localEulerAngles = colorButtonTemplate.transform.localEulerAngles;
            }

            button.BindColorDetail(item);
            button.GetComponent<UISprite>().color = item.MainColor;
            // All colour buttons share one handler, which uses GuiEventForwarder.GetActive() to
            // find the button that was pressed.
            button.OnClicked(OnColorButtonClicked);

            button.transform.localPosition = new Vector3(x1, y1, 0);

            x1 += colorButtonTemplate.width * 1.5f;
            if (x1 > colorsWidget.width/2 - 20)
            {
                x1 = x;
                y1 -= colorButtonTemplate.height * 1.5f;
            }
        }
    }

    /// <summary>
    /// Previews the picked colour on the car only. Nothing is charged or saved until
    /// OnOkColorSelection, and cancelling restores the saved colour.
    /// </summary>
    void OnColorButtonClicked(bool isDown)
    {
        if (isDown)
        {
            ColorUIButton colorUIButton = GuiEventForwarder.GetActive() as ColorUIButton;
            if (null != colorUIButton)
            {
                selectedCarColor = colorUIButton.GetColorDetail();

                GarageManager.Instance().GetSelectedCar().SetColor(colorUIButton.GetColorDetail().MainColor);
            }
        }
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Reads a response such as "0.1;0.25": the first field goes to remoteSetting and the second to
    /// promoBonusChance. Parsing uses the invariant culture, so '.' is the decimal separator on any
    /// device locale. A field that fails to parse leaves its value unchanged. The promo check in
    /// Start runs before this download finishes, so a new chance takes effect the next time Start
    /// runs.
    /// </summary>
    IEnumerator DownloadRemoteVariables()
    {
        WWW remoteVariable = new WWW(remoteVariablesUrl);

        yield return remoteVariable;

		if(remoteVariable.isDone)
		{
			string data = remoteVariable.text;
			if (!string.IsNullOrEmpty(data))
			{
				data = data.Trim();
				// Trim first removes surrounding whitespace, such as a trailing newline, which
				// would otherwise stay attached to the last field.
				string[] datas = data.Split(new string[] { ";" }, StringSplitOptions.None);
				if (datas.Length > 0)
				{
					float v = 0;
					if (float.TryParse(datas[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
					{
						GuiInGarage.remoteSetting = v;
                    }
                    if (datas.Length > 1)
                    {
                        v = 0;
                        if (float.TryParse(datas[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
                        {
                            GuiInGarage.promoBonusChance = v;
                        }
                    }
                }
			}
		}
    }

    /// <summary>
    /// Loops without end, checking every half second. It stops when this object is destroyed, and
    /// it leaves the sprite unchanged while no client exists.
    /// </summary>
    IEnumerator UpdateSignInButton()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            if (PlayServices.GetClient() != null)
            {
                if (PlayServices.GetClient().IsLoggedIn())
                {
                    signInButton.spriteName = "SignOut";
                }
                else
                {
                    signInButton.spriteName = "SignIn";
                }
            }
        }
    }
    #endregion

    #region Global Data Events
    /// <summary>
    /// Replaces the "checking cloud" message from OnSavedGamesButtonClicked with the local and
    /// cloud comparison.
    /// </summary>
    void OnCloudDataLoaded()
    {
        errorPopup.SetActive(false);
        cloudPopup.SetActive(true);
        cloudCashLabel.text = CloudSave.cash.ToString();
        cloudCarsLabel.text = CloudSave.carCount.ToString();
        localCashLabel.text = GlobalData.GetCash().ToString();
        localCarsLabel.text = GlobalData.GetUnlockedCars().Count.ToString();
    }

    /// <summary>
    /// Closes the comparison popup and reports success through the shared message popup.
    /// </summary>
    void OnCloudSaved()
    {
        cloudPopup.SetActive(false);
        ShowSavedPopup();
    }

    /// <summary>
    /// Closes both popups without showing an error message.
    /// </summary>
    void OnCloudFailed()
    {
        cloudPopup.SetActive(false);
        errorPopup.SetActive(false);
    }

    /// <summary>
    /// A successful connection starts the multiplayer race on road1 whatever screen is showing. A
    /// failure is shown only on the waiting screen, where the spinner stops and the player leaves
    /// with back or cancel.
    /// </summary>
    void OnRoomConnected(bool success)
    {
        if (success)
        {
            currentScene = "road1";
            waitingSpinner.SetActive(false);
            GameManager.SetGameType(GameManager.GameType.Multiplayer);
            LoadScene();
        }
        else if (gameState == GameStates.MultiplayerWaiting)
        {
            connectionFailedMessage.SetActive(true);
            waitingSpinner.SetActive(false);
        }
    }
    #endregion

    #region Rewards
    /// <summary>
    /// Only a finished ad pays 400 cash; a skipped or failed ad pays nothing.
    /// </summary>
    void RewardResult(UnityEngine.Advertisements.ShowResult result)
	{
		if (result == UnityEngine.Advertisements.ShowResult.Finished)
		{
			AddCash(400);
		}
	}

    /// <summary>
    /// Pays the amount reported by the event; the currency name is not used.
    /// </summary>
    void OnAdColony(bool success, string currency, int amount)
    {
        if (success)
        {
            AddCash(amount);
        }
    }

    /// <summary>
    /// Redraws before showing the popup, so prices and tints reflect the new balance, then saves.
    /// For example, 1200 cash plus a 400 reward shows 1600.
    /// </summary>
    void AddCash(int val)
    {
        GlobalData.SetCash(GlobalData.GetCash() + val);
        UpdateMenuState();
        ShowRewardPopup(val);
        GlobalData.SaveState();
    }

    void PlayBuySound()
    {
        if (null != buySound)
        {
            // Plays at the world origin, so the clip's position does not depend on the camera.
            AudioSource.PlayClipAtPoint(buySound, Vector3.zero);
        }
    }
    #endregion

    #region Popups
    /// <summary>
    /// Called only after the click handler has found an upgrade and checked that the player can
    /// pay; the stored key waits here for OK.
    /// </summary>
    void OnSetUpgrade(string upgrade)
    {
        upgradePopup.SetActive(true);
        upgradePopupTitle.text = "Upgrade";
        upgradePopupText.text = "Do you want to upgrade?";

        upType = upgrade;
        popupAction = EnPopupType.Upgrade;
    }

    /// <summary>
    /// The buy panel is hidden while the popup is open; CloseUpgradePopup calls UpdateMenuState,
    /// which shows it again if the car is still locked.
    /// </summary>
    void ShowBuyPopup()
    {
        carBuyPanel.gameObject.SetActive(false);
        upgradePopup.SetActive(true);
        upgradePopupTitle.text = "Buy";
        upgradePopupText.text = "Do you want to buy this car?";

        popupAction = EnPopupType.Car;
    }

    void ShowColorsPopup()
    {
        // Clearing the selection means OK does nothing until a colour is picked in this session.
        selectedCarColor = null;
        colors.SetActive(true);
    }

    /// <summary>
    /// Restores the colour saved in GlobalData, which undoes any preview; after a purchase, the
    /// saved colour is already the new one.
    /// </summary>
    void CloseColorsPopup()
    {
        string colorName = GlobalData.GetCarColor(GarageManager.Instance().GetSelectedCar().name);
        Color savedColor = UpgradeManager.Instance().GetColor(colorName);

        GarageManager.Instance().GetSelectedCar().SetColor(savedColor);
        selectedCarColor = null;
        colors.SetActive(false);
    }

    void ShowQuitPopup()
    {
        quitPopup.SetActive(true);
    }

    /// <summary>
    /// Resets the pending action so a stale upgrade or purchase cannot be applied by a later OK.
    /// </summary>
    void CloseUpgradePopup()
    {
        upgradePopup.SetActive(false);
        upType = null;
        popupAction = EnPopupType.None;
        UpdateMenuState();
    }

    void ShowLoginWarning()
    {
        errorPopupTitle.text = "Warning";
        errorPopupText.text = "In order to play online race, you must login to games services.";
        errorPopup.SetActive(true);
    }

    void ShowLicensePlatePopup()
    {
        errorPopupTitle.text = "License Plate";
        // The limit of 5 matches the check in OnNicknameClicked.
        errorPopupText.text = "To modify license plate, you need to win 5 online races!";
        errorPopup.SetActive(true);
    }

    void ShowRewardPopup(int v)
    {
        errorPopupTitle.text = "Reward";
        // For example, a reward of 400 reads "You have won 400 cash!".
        errorPopupText.text = String.Format("You have won {0} cash!", v);
        errorPopup.SetActive(true);
    }

    void ShowSavedPopup()
    {
        errorPopupTitle.text = "Save";
        errorPopupText.text = "Saved to cloud successfully!";
        errorPopup.SetActive(true);
    }

    void ShowLoadedPopup()
    {
        errorPopupTitle.text = "Load";
        errorPopupText.text = "Loaded from cloud successfully!";
        errorPopup.SetActive(true);
    }

    void ShowCheckingCloudPopup()
    {
        errorPopupTitle.text = "Saved Games";
        errorPopupText.text = "Checking cloud, please wait...";
        errorPopup.SetActive(true);
    }
    #endregion

    #region UI Handlers
    void OnQuitNoClicked(bool v)
    {
        if (v)
        {
            quitPopup.SetActive(false);
        }
    }

    void OnQuitYesClicked(bool v)
    {
        if (v)
        {
            // Application.Quit has no effect in the Unity editor; it closes the player on device.
            Application.Quit();
        }
    }

    void OnRateClicked(bool v)
    {
        if (v)
        {
            quitPopup.SetActive(false);
            // Closes the quit popup, then opens the game's store page.
            Application.OpenURL("market://details?id=com.calralio.drift");
        }
    }

    /// <summary>
    /// The choice is stored in GameManager, and OnSelectCar reads it back; the green bold sprite
    /// only marks it on screen.
    /// </summary>
    void OnSinglePlayerClicked(bool v)
    {
        if (v)
        {
            GameManager.SetGameType(GameManager.GameType.SinglePlayer);
            singlePlayerButton.color = Color.green;
            singlePlayerButton.spriteName = "FlatBold";
            multiplayerButton.color = Color.white;
            multiplayerButton.spriteName = "Flat";
        }
    }

    void OnMultiplayerClicked(bool v)
    {
        if (v)
        {
            GameManager.SetGameType(GameManager.GameType.Multiplayer);
            singlePlayerButton.color = Color.white;
            singlePlayerButton.spriteName = "Flat";
            multiplayerButton.color = Color.green;
            multiplayerButton.spriteName = "FlatBold";
        }
    }

    /// <summary>
    /// This choice is held only in the button tints, which OnSelectCar reads when Next is pressed
    /// on the track screen.
    /// </summary>
    void OnTrack1Clicked(bool v)
    {
        if (v)
        {
            track1Button.color = Color.green;
            track1Button.spriteName = "FlatBold";
            track2Button.color = Color.white;
            track2Button.spriteName = "Flat";
        }
    }

    void OnTrack2Clicked(bool v)
    {
        if (v)
        {
            track1Button.color = Color.white;
            track1Button.spriteName = "Flat";
            track2Button.color = Color.green;
            track2Button.spriteName = "FlatBold";
        }
    }

    /// <summary>
    /// Each handler highlights exactly one of the three setting buttons.
    /// </summary>
    void OnSetting1Clicked(bool v)
    {
        if (v)
        {
            setting1Button.color = Color.green;
            setting1Button.spriteName = "FlatBold";
            setting2Button.color = Color.white;
            setting2Button.spriteName = "Flat";
            setting3Button.color = Color.white;
            setting3Button.spriteName = "Flat";
        }
    }

    void OnSetting2Clicked(bool v)
    {
        if (v)
        {
            setting1Button.color = Color.white;
            setting1Button.spriteName = "Flat";
            setting2Button.color = Color.green;
            setting2Button.spriteName = "FlatBold";
            setting3Button.color = Color.white;
            setting3Button.spriteName = "Flat";
        }
    }

    void OnSetting3Clicked(bool v)
    {
        if (v)
        {
            setting1Button.color = Color.white;
            setting1Button.spriteName = "Flat";
            setting2Button.color = Color.white;
            setting2Button.spriteName = "Flat";
            setting3Button.color = Color.green;
            setting3Button.spriteName = "FlatBold";
        }
    }

    void OnQuickMatchClicked(bool v)
    {
        if (v)
        {
            // Read by OnSelectCar to choose between quick match and a friend invite.
            multiplayerType = MultiplayerType.QuickMatch;
            quickMatchButton.color = Color.green;
            quickMatchButton.spriteName = "FlatBold";
            inviteFriendButton.color = Color.white;
            inviteFriendButton.spriteName = "Flat";
        }
    }

    void OnInviteFriendClicked(bool v)
    {
        if (v)
        {
            multiplayerType = MultiplayerType.InviteFriend;
            quickMatchButton.color = Color.white;
            quickMatchButton.spriteName = "Flat";
            inviteFriendButton.color = Color.green;
            inviteFriendButton.spriteName = "FlatBold";
        }
    }

    /// <summary>
    /// The sprite is not changed here; UpdateSignInButton picks up the new login state within half
    /// a second.
    /// </summary>
    void OnSignInClicked(bool v)
    {
        if (v && PlayServices.GetClient() != null)
        {
            if (PlayServices.GetClient().IsLoggedIn())
            {
                PlayServices.GetClient().SignOut();
            }
            else
            {
                PlayServices.GetClient().Login();
            }
        }
    }

    void OnNicknameClicked(bool v)
    {
        if (v)
        {
            // Renaming needs 5 online wins. The keyboard opens with the current name, and Update
            // applies the result once the player is done.
            if (GlobalData.GetOnlineWins() >= 5)
            {
                usernameInput = TouchScreenKeyboard.Open(GlobalData.GetPlayerName());
            }
            else
            {
                ShowLicensePlatePopup();
            }
        }
    }

    void OnOkUpgradePopupClicked(bool v)
    {
        if (v)
        {
            // Any other popupAction, such as None, applies nothing, but the popup still closes
            // below.
            switch (popupAction)
            {
                case EnPopupType.Upgrade:
                    if (!string.IsNullOrEmpty(upType))
                    {
                        // The player can be charged only through UpgradeManager.Upgrade; the sound
                        // plays and the game saves only when it reports success, while the redraw
                        // happens in both cases.
                        bool upgraded = UpgradeManager.Instance().Upgrade(upType, GarageManager.Instance().GetSelectedCar());
                        if (upgraded)
                        {
                            PlayBuySound();
                            GlobalData.SaveState();
                        }
                        UpdateMenuState();
                    }
                    break;
                case EnPopupType.Car:
                    // Cash is checked again because it may have changed since the popup opened.
                    // For example, 12000 cash and a 10000 price leave 2000, and the car is
                    // unlocked.
                    if (GlobalData.GetCash() >= GarageManager.Instance().GetSelectedCar().buyPrice)
                    {
                        GlobalData.SetCash(GlobalData.GetCash() - GarageManager.Instance().GetSelectedCar().buyPrice);
                        PlayBuySound();

                        // The name is added only if missing, so the unlocked list never holds
                        // duplicates.
                        if (!GlobalData.GetUnlockedCars().Contains(GarageManager.Instance().GetSelectedCar().name))
                        {
                            GlobalData.GetUnlockedCars().Add(GarageManager.Instance().GetSelectedCar().name);
                        }

                        GlobalData.SaveState();
                    }
                    UpdateMenuState();
                    break;
            }

            CloseUpgradePopup();
        }
    }

    void OnCancelUpgradePopupClicked(bool v)
    {
        if (v)
        {
            CloseUpgradePopup();
        }
    }

    void OnOkErrorPopupClicked(bool v)
    {
        if (v)
        {
            errorPopup.SetActive(false);
        }
    }

    void OnPromoBonusButtonClicked(bool v)
    {
        if (v)
        {
            promoBonusPopup.SetActive(true);
        }
    }

    void OnPromoBonusOkClicked(bool v)
    {
        if (v)
        {
            // Opens the store page, grants 3000 cash and marks the promo done, which stops Start
            // from offering either promo again.
            Application.OpenURL("market://details?id=com.calralio.racing");
            promoBonusPopup.SetActive(false);
            GlobalData.SetCash(GlobalData.GetCash() + 3000);
            GlobalData.SetPromoDone(true);
            GlobalData.SaveState();
            promoBonusButton.SetActive(false);
            UpdateMenuState();
        }
    }

    void OnPromoBonusCancelClicked(bool v)
    {
        if (v)
        {
            promoBonusPopup.SetActive(false);
        }
    }

    void OnPromoButtonClicked(bool v)
    {
        if (v)
        {
            promoPopup.SetActive(true);
        }
    }

    void OnPromoOkClicked(bool v)
    {
        if (v)
        {
            // Same as the bonus promo but without the cash grant.
            Application.OpenURL("market://details?id=com.calralio.racing");
            promoPopup.SetActive(false);
            GlobalData.SetPromoDone(true);
            GlobalData.SaveState();
            promoButton.SetActive(false);
            UpdateMenuState();
        }
    }

    void OnPromoCancelClicked(bool v)
    {
        if (v)
        {
            promoPopup.SetActive(false);
        }
    }

    void OnNextButtonClicked(bool v)
    {
        if (v)
        {
            OnSelectCar();
        }
    }

    /// <summary>
    /// The arrows change the selected car, then redraw prices, stats and the buy panel for it.
    /// </summary>
    void OnCarLeftButtonClicked(bool v)
    {
        if (v)
        {
            GarageManager.Instance().SelectPreviousCar();
            UpdateMenuState();
        }
    }

    void OnCarRightButtonClicked(bool v)
    {
        if (v)
        {
            GarageManager.Instance().SelectNextCar();
            UpdateMenuState();
        }
    }

    /// <summary>
    /// Shows the confirmation only when a next speed upgrade exists and the player can pay. For
    /// example, a 2500 price with 2000 cash ignores the click; the red tint already marks it.
    /// </summary>
    void OnSpeedClicked(bool v)
    {
        if (v && null != GarageManager.Instance().GetSelectedCar())
        {
            string t = null;
            if (UpgradeManager.Instance().TryGetUpgrade(GarageManager.Instance().GetSelectedCar().name, UpgradeManager.EnUpgradeType.Speed, ref t))
            {
                int val = UpgradeManager.Instance().GetUpgradePrice(t);
                if (GlobalData.GetCash() >= val)
                {
                    OnSetUpgrade(t);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnSpeedClicked, for handling.
    /// </summary>
    void OnHandlingClicked(bool v)
    {
        if (v && null != GarageManager.Instance().GetSelectedCar())
        {
            string t = null;
            if (UpgradeManager.Instance().TryGetUpgrade(GarageManager.Instance().GetSelectedCar().name, UpgradeManager.EnUpgradeType.Handling, ref t))
            {
                int val = UpgradeManager.Instance().GetUpgradePrice(t);
                if (GlobalData.GetCash() >= val)
                {
                    OnSetUpgrade(t);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnSpeedClicked, for braking.
    /// </summary>
    void OnBrakingClicked(bool v)
    {
        if (v && null != GarageManager.Instance().GetSelectedCar())
        {
            string t = null;
            if (UpgradeManager.Instance().TryGetUpgrade(GarageManager.Instance().GetSelectedCar().name, UpgradeManager.EnUpgradeType.Braking, ref t))
            {
                int val = UpgradeManager.Instance().GetUpgradePrice(t);
                if (GlobalData.GetCash() >= val)
                {
                    OnSetUpgrade(t);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as OnSpeedClicked, for nitro.
    /// </summary>
    void OnNitroClicked(bool v)
    {
        if (v && null != GarageManager.Instance().GetSelectedCar())
        {
            string t = null;
            if (UpgradeManager.Instance().TryGetUpgrade(GarageManager.Instance().GetSelectedCar().name, UpgradeManager.EnUpgradeType.Nitro, ref t))
            {
                int val = UpgradeManager.Instance().GetUpgradePrice(t);
                if (GlobalData.GetCash() >= val)
                {
                    OnSetUpgrade(t);
                }
            }
        }
    }

    void OnCarBuyClicked(bool v)
    {
        // The buy popup opens only when the player can pay the selected car's price.
        if (v && GlobalData.GetCash() >= GarageManager.Instance().GetSelectedCar().buyPrice)
        {
            ShowBuyPopup();
        }
    }

    void OnColorsClicked(bool v)
    {
        if (v)
        {
            ShowColorsPopup();
        }
    }

    void OnCancelColorSelection(bool v)
    {
        if (v)
        {
            CloseColorsPopup();
        }
    }

    void OnOkColorSelection(bool v)
    {
        // Charges 6000 only when a new colour differs from the saved one. For example, 7000 cash
        // leaves 1000. If the colour is unchanged or the player cannot pay, nothing happens and
        // the popup stays open with the preview.
        if (v && selectedCarColor != null)
        {
            string currentColor = GlobalData.GetCarColor(GarageManager.Instance().GetSelectedCar().name);
            if (!selectedCarColor.Name.Equals(currentColor) && GlobalData.GetCash() >= 6000)
            {
                GlobalData.SetCash(GlobalData.GetCash() - 6000);
                PlayBuySound();
                // The colour is saved before CloseColorsPopup, so the colour it restores is the
                // new one.
                GlobalData.SetCarColor(GarageManager.Instance().GetSelectedCar().name, selectedCarColor.Name);
                GlobalData.SaveState();
                CloseColorsPopup();
                UpdateMenuState();
            }
        }
    }

    void OnBackButtonClicked(bool v)
    {
        if (v)
        {
            // Behaves the same as the Escape key.
            OnPopupBackButtonPressed();
        }
    }

    void OnOptionsButtonClicked(bool v)
    {
        if (v)
        {
            optionsPopup.SetActive(true);
        }
    }

    void OnSavedGamesButtonClicked(bool v)
    {
        if (v && PlayServices.GetClient() != null)
        {
            // When logged in, shows a waiting message and requests the cloud data; the result
            // arrives in OnCloudDataLoaded or OnCloudFailed. When not logged in, the click only
            // starts a login.
            if (PlayServices.GetClient().IsLoggedIn())
            {
                ShowCheckingCloudPopup();
                PlayServices.GetClient().LoadCloudData();
            }
            else
            {
                PlayServices.GetClient().Login();
            }
        }
    }

    /// <summary>
    /// Applies the change at once, but writes it to storage only when GlobalData.SaveState runs, as
    /// in OnOptionsOkClicked.
    /// </summary>
    void SetSound(bool on)
    {
        if (on)
        {
            GlobalData.SetSoundVolume(1f);
            AudioListener.volume = 1;
        }
        else
        {
            GlobalData.SetSoundVolume(0f);
            AudioListener.volume = 0;
        }
        UpdateSoundLabel();
    }

    void UpdateQualityLabel()
    {
        if (GlobalData.IsHighQuality())
        {
            qualityLabel.text = "On";
        }
        else
        {
            qualityLabel.text = "Off";
        }
    }

    void UpdateSoundLabel()
    {
        if (GlobalData.GetSoundVolume() > 0.5f)
        {
            soundLabel.text = "On";
        }
        else
        {
            soundLabel.text = "Off";
        }
    }

    void ToggleQuality()
    {
        GlobalData.SetHighQuality(!GlobalData.IsHighQuality());
        UpdateQualityLabel();
    }

    void UpdateControlLabel()
    {
        if (GlobalData.IsAutoControl())
        {
            controlLabel.text = "Auto";
        }
        else
        {
            controlLabel.text = "Manual";
        }
    }

    void OnQualityClicked(bool v)
    {
        if (v)
        {
            ToggleQuality();
        }
    }

    void OnSoundClicked(bool v)
    {
        if (v)
        {
            // Uses the same 0.5 threshold as elsewhere; for example, a stored 0.7 counts as on and
            // is switched off.
            if (GlobalData.GetSoundVolume() > 0.5f)
            {
                SetSound(false);
            }
            else
            {
                SetSound(true);
            }
        }
    }

    void OnControlClicked(bool v)
    {
        if (v)
        {
            GlobalData.SetAutoControl(!GlobalData.IsAutoControl());
            UpdateControlLabel();
        }
    }

    void OnOptionsOkClicked(bool v)
    {
        if (v)
        {
            // Saves all option changes made while the popup was open.
            GlobalData.SaveState();
            optionsPopup.gameObject.SetActive(false);
        }
    }

    void OnClickCloudSaveButton(bool isDown)
    {
        if(isDown)
        {
            // Records the save choice and asks first, since the cloud copy will be replaced.
            cloudPopupAction = enCloudPopupActionType.SaveCloud;
            confirmPopupText.text = "Cloud data will be overwritten. Continue?";
            confirmPopup.SetActive(true);
            cloudPopup.SetActive(false);
        }
    }

    void OnClickCloudLoadButton(bool isDown)
    {
        if(isDown)
        {
            // Records the load choice and asks first, since local progress will be replaced.
            cloudPopupAction = enCloudPopupActionType.LoadCloud;
            confirmPopupText.text = "Local data will be overwritten. Continue?";
            confirmPopup.SetActive(true);
            cloudPopup.SetActive(false);
        }
    }

    void OnClickCloudCancelButton(bool isDown)
    {
        if(isDown)
        {
            cloudPopup.SetActive(false);
        }
    }

    void OnConfirmYesClicked(bool v)
    {
        if (v)
        {
            confirmPopup.SetActive(false);

            // A save is sent through the client, and the result arrives in OnCloudSaved or
            // OnCloudFailed. A load applies CloudSave, the data listed in the cloud popup, at once
            // and redraws the menu.
            if (cloudPopupAction == enCloudPopupActionType.SaveCloud)
            {
                if (PlayServices.GetClient() != null)
                {
                    PlayServices.GetClient().SaveToCloud();
                }
            }
            else if (cloudPopupAction == enCloudPopupActionType.LoadCloud)
            {
                CloudSave.Apply();
                ShowLoadedPopup();
                UpdateMenuState();
            }
        }
    }

    void OnConfirmNoClicked(bool v)
    {
        if (v)
        {
            confirmPopup.SetActive(false);
        }
    }

    void OnLeaderboardButtonClicked(bool v)
    {
        // Opens the leaderboard when logged in; otherwise the click only starts a login.
        if (v && PlayServices.GetClient() != null)
        {
            if (PlayServices.GetClient().IsLoggedIn())
            {
                PlayServices.GetClient().ShowLeaderboard();
            }
            else
            {
                PlayServices.GetClient().Login();
            }
        }
    }

    void OnAchievementsButtonClicked(bool v)
    {
        // Opens achievements when logged in; otherwise the click only starts a login.
        if (v && PlayServices.GetClient() != null)
        {
            if (PlayServices.GetClient().IsLoggedIn())
            {
                PlayServices.GetClient().ShowAchievements();
            }
            else
            {
                PlayServices.GetClient().Login();
            }
        }
    }
    #endregion

    #region Screen Process
    /// <summary>
    /// Each case sets every panel's visibility, so no panel from the previous screen stays shown.
    /// The back label and icon are reset first, and only MultiplayerWaiting changes them to CANCEL
    /// and grey. With push true, the old state is saved so back returns to it.
    /// </summary>
    void SetGameState(GameStates state, bool push = false)
    {
        if (push)
        {
            previousState.Push(gameState);
        }

        backButtonLabel.text = "BACK";
        backButtonIcon.color = Color.black;
        
        switch (state)
        {
            case GameStates.GarageMenu:
                carStatsPanel.SetActive(true);
                menuButtons.SetActive(true);
                backButton.gameObject.SetActive(false);
                nextButton.gameObject.SetActive(true);
                CarLeftButton.gameObject.SetActive(true);
                CarRightButton.gameObject.SetActive(true);
                gameModes.SetActive(false);
                trackSelection.SetActive(false);
                settingSelection.SetActive(false);
                multiplayerModes.SetActive(false);
                waitingPanel.SetActive(false);
                titleLabel.text = "CAR SELECTION";
                break;
            case GameStates.ModeSelection:
                carStatsPanel.SetActive(false);
                menuButtons.SetActive(false);
                backButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
                CarLeftButton.gameObject.SetActive(false);
                CarRightButton.gameObject.SetActive(false);
                gameModes.SetActive(true);
                trackSelection.SetActive(false);
                settingSelection.SetActive(false);
                multiplayerModes.SetActive(false);
                waitingPanel.SetActive(false);
                titleLabel.text = "GAME MODE SELECTION";
                break;
            case GameStates.TrackSelection:
                carStatsPanel.SetActive(false);
                menuButtons.SetActive(false);
                backButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
                CarLeftButton.gameObject.SetActive(false);
                CarRightButton.gameObject.SetActive(false);
                gameModes.SetActive(false);
                trackSelection.SetActive(true);
                settingSelection.SetActive(false);
                multiplayerModes.SetActive(false);
                waitingPanel.SetActive(false);
                titleLabel.text = "TRACK SELECTION";
                break;
            case GameStates.MultiplayerModes:
                carStatsPanel.SetActive(false);
                menuButtons.SetActive(false);
                backButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(true);
                CarLeftButton.gameObject.SetActive(false);
                CarRightButton.gameObject.SetActive(false);
                gameModes.SetActive(false);
                trackSelection.SetActive(false);
                settingSelection.SetActive(false);
                multiplayerModes.SetActive(true);
                waitingPanel.SetActive(false);
                titleLabel.text = "MULTIPLAYER";
                break;
            case GameStates.MultiplayerWaiting:
                carStatsPanel.SetActive(false);
                menuButtons.SetActive(false);
                backButton.gameObject.SetActive(true);
                nextButton.gameObject.SetActive(false);
                CarLeftButton.gameObject.SetActive(false);
                CarRightButton.gameObject.SetActive(false);
                gameModes.SetActive(false);
                trackSelection.SetActive(false);
                settingSelection.SetActive(false);
                multiplayerModes.SetActive(false);
                waitingPanel.SetActive(true);
                titleLabel.text = "MULTIPLAYER";
                backButtonLabel.text = "CANCEL";
                connectionFailedMessage.SetActive(false);
                waitingSpinner.SetActive(true);
                backButtonIcon.color = new Color32(128, 128, 128, 255);
                break;
        }

        // Assigned after the panels change, so gameState always names the screen being shown.
        gameState = state;
    }

    void Update()
    {
        // Runs once, on the first frame, to hide the loading widgets and draw the menu from the
        // current data.
        if(initialCall)
        {
            initialCall = false;
            loadingIndicator.gameObject.SetActive(false);
            loadingBar.gameObject.SetActive(false);

            UpdateMenuState();
        }

        // Set every frame, so the Next label follows car changes made anywhere.
        UpdateSelectedCarColor();

        // Drives the loading bar while a scene is loading. The bar spans 1280 units, centred on 0.
        // progress + 0.05 keeps the bar visible at the start. Example: progress 0.45 gives filled
        // 0.5, a width of 640, and the indicator at -640 + 640 = 0.
        if (loadingProgress != null)
        {
            float barWidth = 1280f;
            float filled = loadingProgress.progress + 0.05f;
            loadingIndicator.transform.localPosition = new Vector3(-barWidth/2 + barWidth * filled, loadingBar.transform.localPosition.y, loadingBar.transform.localPosition.z);
            loadingBar.width = (int)(barWidth * filled);
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnPopupBackButtonPressed();
        }
        else if (Input.GetKeyUp(KeyCode.F1))
        {
            // The screenshot file is named after the current local time, down to the second.
            Application.CaptureScreenshot(DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png");
        }

        if (waitingSpinner.activeSelf)
        {
            // Turns the spinner 120 degrees per second, one full turn every 3 seconds.
            waitingSpinner.transform.Rotate(0, 0, -Time.deltaTime * 120);
        }

        // Applies a finished keyboard entry once. An empty entry becomes an empty name; any other
        // is trimmed and cut to 15 characters. For example, " SpeedyDriverNumberOne " becomes
        // "SpeedyDriverNum". The saved name is copied to the label and the selected car, and the
        // handle is cleared.
        if (null != usernameInput && usernameInput.done)
        {
            string name = usernameInput.text;
            if (string.IsNullOrEmpty(name))
            {
                name = string.Empty;
            }
            else
            {
                name = name.Trim();
                if (name.Length > 15)
                {
                    name = name.Substring(0, 15);
                }
            }

            GlobalData.SetPlayerName(name);
            nicknameLabel.text = GlobalData.GetPlayerName();

            if (null != GarageManager.Instance().GetSelectedCar())
            {
                GarageManager.Instance().GetSelectedCar().SetNickname(GlobalData.GetPlayerName());
            }

            usernameInput = null;
        }
    }

    /// <summary>
    /// Each press handles one thing, in order: it does nothing while a Chartboost view is visible,
    /// closes the first open popup in the order below, and on the car screen closes the upgrade
    /// popup or asks to quit. Otherwise it goes back one screen.
    /// </summary>
    void OnPopupBackButtonPressed()
    {
        if (Chartboost.isAnyViewVisible())
        {
            return;
        }

        if(errorPopup.activeSelf)
        {
            errorPopup.SetActive(false);
            return;
        }

        if(optionsPopup.activeSelf)
        {
            optionsPopup.SetActive(false);
            return;
        }

        if (colors.activeSelf)
        {
            CloseColorsPopup();
            return;
        }

        if (quitPopup.activeSelf)
        {
            quitPopup.SetActive(false);
            return;
        }

        if (cloudPopup.activeSelf)
        {
            cloudPopup.SetActive(false);
            return;
        }

        if (confirmPopup.activeSelf)
        {
            confirmPopup.SetActive(false);
            return;
        }

        if (promoBonusPopup.activeSelf)
        {
            promoBonusPopup.SetActive(false);
            return;
        }

        if (promoPopup.activeSelf)
        {
            promoPopup.SetActive(false);
            return;
        }

        // The upgrade popup is checked only on the car screen, the screen where it is opened.
        if (gameState == GameStates.GarageMenu)
        {
            if(upgradePopup.activeSelf)
            {
                CloseUpgradePopup();
            }
            else
            {
                ShowQuitPopup();
            }
            return;
        }

        // Cancelling the wait leaves the matchmaking room before going back.
        if (gameState == GameStates.MultiplayerWaiting && PlayServices.GetClient() != null)
        {
            PlayServices.GetClient().LeaveRoom();
        }

        // Returns to the last pushed state, or to the car screen if the stack is empty. For
        // example, car, then mode, then multiplayer, then waiting: back from waiting returns to
        // multiplayer.
        GameStates state = GameStates.GarageMenu;
        if (previousState.Count > 0)
        {
            state = previousState.Pop();
        }

        SetGameState(state, false);
    }

    /// <summary>
    /// Handles Next on each screen. The car screen moves on only for an unlocked car. The mode
    /// screen either requires login for multiplayer or loads road1 for single player. The
    /// multiplayer screen starts matchmaking. The track screen loads the chosen track. On the
    /// waiting screen Next is hidden, so nothing happens.
    /// </summary>
    void OnSelectCar()
    {
        if (null != GarageManager.Instance().GetSelectedCar())
        {
            switch (gameState)
            {
                case GameStates.GarageMenu:
                    if (GlobalData.GetUnlockedCars().Contains(GarageManager.Instance().GetSelectedCar().name))
                    {
                        SetGameState(GameStates.ModeSelection, true);
                    }
                    break;
                case GameStates.ModeSelection:
                    if (GameManager.GetGameType() == GameManager.GameType.Multiplayer)
                    {
                        if (PlayServices.GetClient() != null)
                        {
                            if (PlayServices.GetClient().IsLoggedIn())
                            {
                                SetGameState(GameStates.MultiplayerModes, true);
                            }
                            else
                            {
                                ShowLoginWarning();
                            }
                        }
                        else
                        {
                            ShowLoginWarning();
                        }
                    }
                    else if (GameManager.GetGameType() == GameManager.GameType.SinglePlayer)
                    {
                        currentScene = "road1";
                        LoadScene();
                    }
                    break;
                case GameStates.MultiplayerModes:
                    SetGameState(GameStates.MultiplayerWaiting, true);
                    // The variant that GameManager gives for road1 is passed to matchmaking;
                    // OnRoomConnected loads road1 once a room is ready.
                    uint variant = GameManager.GetTrackVariant("road1");
                    if (multiplayerType == MultiplayerType.InviteFriend)
                    {
                        waitingLabel.text = "Waiting for your friend to accept...";
                        PlayServices.InviteFriend(variant);
                    }
                    else
                    {
                        waitingLabel.text = "Searching for an opponent...";
                        PlayServices.StartQuickMatch(variant);
                    }
                    break;
                case GameStates.TrackSelection:
                    // The green tint decides the scene: track 1 loads "s", track 2 loads "t1", and
                    // with neither highlighted it loads "road1".
                    if (track1Button.color == Color.green)
                    {
                        currentScene = "s";
                    }
                    else if (track2Button.color == Color.green)
                    {
                        currentScene = "t1";
                    }
                    else
                    {
                        currentScene = "road1";
                    }
                    LoadScene();
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing unless a car is selected and unlocked. Otherwise it saves that car as the
    /// chosen one, hides the sign-in button, and starts an asynchronous load whose progress Update
    /// draws.
    /// </summary>
    void LoadScene()
    {
        if (null != GarageManager.Instance().GetSelectedCar()
            && GlobalData.GetUnlockedCars().Contains(GarageManager.Instance().GetSelectedCar().name))
        {
            GlobalData.SetChosenCar(GarageManager.Instance().GetSelectedCar().name);
            GlobalData.SaveState();

            signInButton.gameObject.SetActive(false);

            loadingProgress = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(currentScene);

            loadingIndicator.gameObject.SetActive(true);
            loadingBar.gameObject.SetActive(true);

            // Starts the indicator at the left edge, half the screen width left of centre.
            loadingIndicator.transform.localPosition = new Vector3(-NGUITools.screenSize.x / 2, loadingIndicator.transform.localPosition.y, loadingIndicator.transform.localPosition.z);
            loadingScreen.SetActive(true);
        }
    }
    #endregion

    #region UI Updates
    /// <summary>
    /// Greys the Next label for a locked car, matching the rule that OnSelectCar applies on the car
    /// screen.
    /// </summary>
    void UpdateSelectedCarColor()
    {
        if (null != GarageManager.Instance().GetSelectedCar())
        {
            if (GlobalData.GetUnlockedCars().Contains(GarageManager.Instance().GetSelectedCar().name))
            {
                nextButtonLabel.color = Color.black;
            }
            else
            {
                nextButtonLabel.color = new Color32(128, 128, 128, 255);
            }
        }
    }

    /// <summary>
    /// An unlocked car shows its upgrade buttons; a locked one shows the buy panel, tinted by
    /// whether the player can pay. The stat bars are drawn for either kind.
    /// </summary>
    void UpdateMenuState()
    {
        CashValue.text = GlobalData.GetCash().ToString();

        if (null != GarageManager.Instance().GetSelectedCar())
        {
            if (GlobalData.GetUnlockedCars().Contains(GarageManager.Instance().GetSelectedCar().name))
            {
                ShowUpgradeComponent(Speed, SpeedUpgradeValue, UpgradeManager.EnUpgradeType.Speed);
                ShowUpgradeComponent(Handling, HandlingUpgradeValue, UpgradeManager.EnUpgradeType.Handling);
                ShowUpgradeComponent(Braking, BrakingUpgradeValue, UpgradeManager.EnUpgradeType.Braking);
                ShowUpgradeComponent(Nitro, NitroUpgradeValue, UpgradeManager.EnUpgradeType.Nitro);
                carBuyPanel.gameObject.SetActive(false);
            }
            else
            {
                Speed.gameObject.SetActive(false);
                Handling.gameObject.SetActive(false);
                Braking.gameObject.SetActive(false);
                Nitro.gameObject.SetActive(false);
                carBuyPanel.gameObject.SetActive(true);

                CarBuyPrice.text = GarageManager.Instance().GetSelectedCar().buyPrice.ToString();
                if (GlobalData.GetCash() >= GarageManager.Instance().GetSelectedCar().buyPrice)
                {
                    CarBuyButton.color = greenColor;
                }
                else
                {
                    CarBuyButton.color = redColor;
                }
            }

            // Each bar's width is the stat value times its track's width, and the marker is offset
            // by half the width because the track is centred. For example, with a 400 wide track,
            // a value of 0.6 gives a 240 wide bar, and a base of 0.5 puts the marker at 200 - 200
            // = 0.
            float tempWidth = SpeedBar.transform.parent.GetComponent<UISprite>().width;
            SpeedBar.width = (int)(GarageManager.Instance().GetSelectedCar().speedValue * tempWidth);
            SpeedCurrent.transform.localPosition = new Vector3((GarageManager.Instance().GetSelectedCar().speedBaseValue * tempWidth) - tempWidth/2, 0, 0);

            tempWidth = HandlingBar.transform.parent.GetComponent<UISprite>().width;
            HandlingBar.width = (int)(GarageManager.Instance().GetSelectedCar().handlingValue * tempWidth);
            HandlingCurrent.transform.localPosition = new Vector3((GarageManager.Instance().GetSelectedCar().handlingBaseValue * tempWidth) - tempWidth/2, 0, 0);

            tempWidth = BrakingBar.transform.parent.GetComponent<UISprite>().width;
            BrakingBar.width = (int)(GarageManager.Instance().GetSelectedCar().brakingValue * tempWidth);
            BrakingCurrent.transform.localPosition = new Vector3((GarageManager.Instance().GetSelectedCar().brakingBaseValue * tempWidth) - tempWidth/2, 0, 0);

            tempWidth = NitroBar.transform.parent.GetComponent<UISprite>().width;
            NitroBar.width = (int)(GarageManager.Instance().GetSelectedCar().nitroValue * tempWidth);
            NitroCurrent.transform.localPosition = new Vector3((GarageManager.Instance().GetSelectedCar().nitroBaseValue * tempWidth) - tempWidth/2, 0, 0);
        }
    }

    /// <summary>
    /// Hides the button when TryGetUpgrade finds no upgrade for this car and type. Otherwise it
    /// shows the price and tints it; an exact match counts as affordable, so a price of 1500 with
    /// 1500 cash is green.
    /// </summary>
    void ShowUpgradeComponent(UISprite upgradeBar, UILabel upgradeText, UpgradeManager.EnUpgradeType upgradeType)
    {
        if (null != GarageManager.Instance().GetSelectedCar())
        {
            string t = null;
            if (UpgradeManager.Instance().TryGetUpgrade(GarageManager.Instance().GetSelectedCar().name, upgradeType, ref t))
            {
                upgradeBar.gameObject.SetActive(true);
                int val = UpgradeManager.Instance().GetUpgradePrice(t);
                upgradeText.text = val.ToString();
                if (GlobalData.GetCash() >= val)
                {
                    upgradeBar.color = greenColor;
                }
                else
                {
                    upgradeBar.color = redColor;
                }
            }
            else
            {
                upgradeBar.gameObject.SetActive(false);
            }
        }
    }
    #endregion

    /// <summary>
    /// Which cloud operation the confirmation popup's Yes button carries out.
    /// </summary>
    private enum enCloudPopupActionType
    {
        SaveCloud = 0,
        LoadCloud = 1,
    }

    private enum MultiplayerType
    {
        QuickMatch = 0,
        InviteFriend = 1,
    }

    /// <summary>
    /// The menu screens that SetGameState switches between and that the back stack stores.
    /// </summary>
    public enum GameStates
    {
        GarageMenu = 0,
        ModeSelection = 1,
        TrackSelection = 2,
        MultiplayerModes = 3,
        MultiplayerWaiting = 4,
    }

    /// <summary>
    /// Values of popupAction; OnOkUpgradePopupClicked applies only Upgrade and Car.
    /// </summary>
    private enum EnPopupType
    {
        None = 0,
        Upgrade = 1,
        Car = 2,
        Color = 3,
    }
}
