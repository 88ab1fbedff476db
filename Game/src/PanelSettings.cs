/*
 * Runs the settings screen, wiring the language, audio, achievement and social-link buttons to
 * handlers and sizing them to the screen. It also keeps their labels and states in step with
 * localization, sign-in state and saved audio preferences. OnStart binds the handlers and names
 * each language button after its language code, then runs FitToScreen before Localize, because
 * Localize positions the tabs from the bounds that FitToScreen caches. Sign-in events from
 * GPGManager are subscribed in OnAwake and removed in OnDestroy; each one swaps the achievements
 * icon and re-runs Localize, which in turn refreshes the audio toggles. Mute choices persist in
 * PlayerPrefs, and the toggle visuals are rebuilt from the current volume and those flags.
 */
using System;
using UnityEngine;

public class PanelSettings : RGUIPanel
{
    public UIDraggablePanel DragPanel;
    public RGUIButton ConnectToFB;
    public RGUIButton ViewAchievements;
    public RGUIButton SNSFacebook;
    public RGUIButton SNSTwitter;
    public RGUIButton SNSYouTube;
    public RGUIButton LanguageTab;
    public RGUIButton AudioTab;
    public RGUIButton OptionEN;
    public RGUIButton OptionFR;
    public RGUIButton OptionIT;
    public RGUIButton OptionDE;
    public RGUIButton OptionES;
    public RGUIButton ToggleMusic;
    public RGUIButton ToggleSFX;
    public UISprite LanguageFrame;

    // version info
    public RGUIButton VersionTab;
    public UILabel VersionNumber;

    /// <summary>
    /// Fixed height of the scroll panel's clip rectangle; only the clip width follows the screen,
    /// through _outer.
    /// </summary>
    private const float CLIP_HEIGHT = 1070f;
    private const float PADDING = 24f;

    /// <summary>
    /// Built in OnStart in the same order as the language buttons; UpdateLanguageOptions walks it,
    /// so it is null until OnStart has run.
    /// </summary>
    private RGUIButton[] LanguageOptions;
    /// <summary>
    /// Screen bounds cached by FitToScreen; Localize reads its x to left-align the tabs.
    /// </summary>
    private Vector4 _bounds;

    private readonly Vector3 DRAG_INIT_POSITION = new Vector3(0f, -140f, -1f);

    private string _loginFBText;
    private string _connectFBText;
    private string _disconnectFBText;

    private string _onText;
    private string _offText;

    /// <summary>
    /// _outer is the screen width minus twice PADDING, and _inner is a further twice PADDING
    /// narrower; both are set by FitToScreen.
    /// </summary>
    private float _outer;
    private float _inner;

    protected override void OnAwake()
    {
        ConnectToFB.transform.parent = null;
        ConnectToFB.gameObject.SetActive(false);

        base.OnAwake();

        // These are static events, so each subscription is undone in OnDestroy; otherwise the
        // destroyed panel would still be invoked on later sign-in changes.
        GPGManager.authenticationSucceededEvent += OnAchievementLoginSuccess;
        GPGManager.authenticationFailedEvent += OnAchievementLoginFailure;
        GPGManager.userSignedOutEvent += OnAchievementLogout;
    }

    protected override void OnStart()
    {
        base.OnStart();

        UIEventListener.Get(OptionEN.gameObject).onClick = OnClickLanguage;
        // Naming the button after its language code lets OnClickLanguage read the code from the
        // clicked GameObject and lets UpdateLanguageOptions match it against UILoc.Lang. The
        // Language value converts implicitly to its string, for example "en_US".
        OptionEN.name = Language.ENGLISH_US;

        UIEventListener.Get(OptionFR.gameObject).onClick = OnClickLanguage;
        OptionFR.name = Language.FRENCH_FR;

        UIEventListener.Get(OptionIT.gameObject).onClick = OnClickLanguage;
        OptionIT.name = Language.ITALIAN_IT;

        UIEventListener.Get(OptionDE.gameObject).onClick = OnClickLanguage;
        OptionDE.name = Language.GERMAN_DE;

        UIEventListener.Get(OptionES.gameObject).onClick = OnClickLanguage;
        OptionES.name = Language.SPANISH_ES;

        LanguageOptions = new RGUIButton[] { OptionEN, OptionFR, OptionIT, OptionDE, OptionES };

        UIEventListener.Get(ViewAchievements.gameObject).onClick = OnViewAchievements;
        UIEventListener.Get(SNSFacebook.gameObject).onClick = OnSNSFacebook;
        UIEventListener.Get(SNSTwitter.gameObject).onClick = OnSNSTwitter;
        UIEventListener.Get(SNSYouTube.gameObject).onClick = OnSNSYouTube;
        UIEventListener.Get(ToggleMusic.gameObject).onClick = OnClickMusic;
        UIEventListener.Get(ToggleSFX.gameObject).onClick = OnClickSFX;

        // The initial icon reflects the current sign-in state; the GPGManager handlers switch it
        // later.
        if ( !AchievementManager.IsUserAuthenticated() )
        {
            ViewAchievements.iconName = "icon_GooglePlusIcon";
        }
        else
        {
            ViewAchievements.iconName = "icon_M_playgames";
        }
        // FitToScreen must come first, because Localize positions the tabs from the _bounds it
        // caches.
        FitToScreen();
        Localize();
    }

    void OnDestroy()
    {
        GPGManager.authenticationSucceededEvent -= OnAchievementLoginSuccess;
        GPGManager.authenticationFailedEvent -= OnAchievementLoginFailure;
        GPGManager.userSignedOutEvent -= OnAchievementLogout;
    }

    public override void Intro(bool instant)
    {
        // Always runs the animated base intro, whatever instant is.
        base.Intro(false);

        DragPanel.panel.transform.localPosition = DRAG_INIT_POSITION;
        // The clip width uses _outer from the most recent FitToScreen, taken before this Intro
        // refits; the height stays at CLIP_HEIGHT.
        DragPanel.panel.clipRange = new Vector4(0f, 0f, _outer, CLIP_HEIGHT);

        UpdateLanguageOptions();
        FitToScreen();
    }

    public void UpdateAudioOptions()
    {
        // Returns early when no AudioManager exists, because UpdateMusic and UpdateSFX dereference
        // it without checks.
        if (AudioManager.Instance == null)
        {
            return;
        }

        UpdateMusic();
        UpdateSFX();
    }

    private void OnClickMusic(GameObject g)
    {
        if (AudioManager.Instance != null)
        {
            // Any positive volume mutes to 0 and stores the flag 1, while a zero volume restores
            // 0.5 and stores 0. UpdateMusic then redraws the button from these values.
            if (AudioManager.Instance.VolumeMusic > 0)
            {
                AudioManager.Instance.VolumeMusic = 0;
                PlayerPrefs.SetInt("musicMuted", 1);
            }
            else
            {
                AudioManager.Instance.VolumeMusic = 0.5f;
                PlayerPrefs.SetInt("musicMuted", 0);
            }
            UIManager.PlayAudio(UIManager.Audio.CONFIRM);
            UpdateMusic();
        }
        UIManager.PlayAudio(UIManager.Audio.MENU);
    }

    private void OnClickSFX(GameObject g)
    {
        if (AudioManager.Instance != null)
        {
            if (AudioManager.Instance.VolumeSFX > 0)
            {
                AudioManager.Instance.VolumeSFX = 0;
                PlayerPrefs.SetInt("SFXMuted", 1);
            }
            else
            {
                AudioManager.Instance.VolumeSFX = 0.5f;
                PlayerPrefs.SetInt("SFXMuted", 0);
            }
            UIManager.PlayAudio(UIManager.Audio.CONFIRM);
            UpdateSFX();
        }
        UIManager.PlayAudio(UIManager.Audio.MENU);
    }

    private void UpdateMusic()
    {
        // Shows ON when the volume is positive or the saved flag is 0, which is also the default
        // when no flag is saved, so a fresh install starts with music on. Each branch also writes
        // the volume back, 0.5 for ON and 0 for OFF, so the volume matches the displayed state.
        if (AudioManager.Instance.VolumeMusic > 0 || PlayerPrefs.GetInt("musicMuted", 0) == 0)
        {
            ToggleMusic.DefaultBaseSprite = "button_small_pressed2";
            ToggleMusic.PressedBaseSprite = "button_small_pressed2";
            ToggleMusic.iconName = "icon_XS_music_default";
            ToggleMusic.Label.color = Palette.WHITE;
            ToggleMusic.Icon.color = Palette.WHITE;
            ToggleMusic.text = UILoc.Localize("ON");
            ToggleMusic.pressed = false;
            AudioManager.Instance.VolumeMusic = 0.5f;
        }
        else
        {
            ToggleMusic.DefaultBaseSprite = "button_small_default";
            ToggleMusic.PressedBaseSprite = "button_small_default";
            ToggleMusic.iconName = "icon_XS_music_disabled";
            ToggleMusic.Label.color = Palette.RG1;
            ToggleMusic.Icon.color = Palette.RG1;
            ToggleMusic.text = UILoc.Localize("OFF");
            ToggleMusic.pressed = false;
            AudioManager.Instance.VolumeMusic = 0f;
        }
    }

    private void UpdateSFX()
    {
        // Same rule as UpdateMusic, applied to the SFXMuted flag and VolumeSFX.
        if (AudioManager.Instance.VolumeSFX > 0 || PlayerPrefs.GetInt("SFXMuted", 0) == 0)
        {
            ToggleSFX.DefaultBaseSprite = "button_small_pressed2";
            ToggleSFX.PressedBaseSprite = "button_small_pressed2";
            ToggleSFX.iconName = "icon_XS_sfx_default";
            ToggleSFX.Label.color = Palette.WHITE;
            ToggleSFX.Icon.color = Palette.WHITE;
            ToggleSFX.text = UILoc.Localize("ON");
            ToggleSFX.pressed = false;
            AudioManager.Instance.VolumeSFX = 0.5f;
        }
        else
        {
            ToggleSFX.DefaultBaseSprite = "button_small_default";
            ToggleSFX.PressedBaseSprite = "button_small_default";
            ToggleSFX.iconName = "icon_XS_sfx_disabled";
            ToggleSFX.Label.color = Palette.RG1;
            ToggleSFX.Icon.color = Palette.RG1;
            ToggleSFX.text = UILoc.Localize("OFF");
            ToggleSFX.pressed = false;
            AudioManager.Instance.VolumeSFX = 0f;
        }
    }

    private void OnClickLanguage(GameObject g)
    {
        UIManager.PlayAudio(UIManager.Audio.MENU);
        // The GameObject name is the language code assigned in OnStart.
        SelectLanguage(g.name);
    }

    private void OnViewAchievements(GameObject g)
    {
        UIManager.PlayAudio(UIManager.Audio.MENU);

        // A false result from ShowAchievementUI sends signed-out users to authentication and gives
        // signed-in users the server error popup.
        if ( !AchievementManager.ShowAchievementUI() )
        {
            if ( !AchievementManager.IsUserAuthenticated() )
            {
                AchievementManager.Instance.AuthenticateUser();
            }
            else
            {
                UIManager.Instance.RequestPopup(PopupData.SERVER_ERROR);
            }
        }
    }

    private void OnAchievementLoginSuccess(string str)
    {
        ViewAchievements.iconName = "icon_M_playgames";
        Localize();
    }

    private void OnGameCenterLogin(bool success)
    {
        ViewAchievements.iconName = "icon_M_playgames";
        Localize();
    }

    private void OnAchievementLoginFailure(string str)
    {
        ViewAchievements.iconName = "icon_GooglePlusIcon";
        Localize();
    }

    private void OnAchievementLogout()
    {
        ViewAchievements.iconName = "icon_GooglePlusIcon";
        Localize();
    }

    private void OnSNSFacebook(GameObject g)
    {
        Application.OpenURL("https://www.facebook.com/examplestudio");
    }

    private void OnSNSTwitter(GameObject g)
    {
        Application.OpenURL("https://twitter.com/examplestudio");
    }

    private void OnSNSYouTube(GameObject g)
    {
        Application.OpenURL("http://www.youtube.com/user/ExampleStudio");
    }

    private void SelectLanguage(string file)
    {
        // The choice is stored under Language before loading. UILoc.Load then replaces the string
        // table, the whole UI is relocalized and the button states are refreshed.
        PlayerPrefs.SetString("Language", file);
        UILoc.Load(file);
        UIManager.Instance.Localize();
        UpdateLanguageOptions();
    }

    private void UpdateLanguageOptions()
    {
        for (int i = 0; i < LanguageOptions.Length; i++)
        {
            RGUIButton langButton = LanguageOptions[i];
            // The button whose code equals UILoc.Lang is pressed and disabled so it cannot be
            // chosen again. If the current language matches none of the five, all of them stay
            // enabled.
            if (UILoc.Lang == langButton.name)
            {
                langButton.pressed = true;
                langButton.isEnabled = false;
            }
            else
            {
                langButton.isEnabled = true;
                langButton.pressed = false;
            }
        }
    }

    public override void Localize()
    {
        LanguageTab.text = UILoc.Localize("Language");
        // Relies on _bounds from FitToScreen; before that runs, _bounds is the default zero
        // vector, which gives left = 24.
        LanguageTab.left = _bounds.x + PADDING;

        AudioTab.text = UILoc.Localize("Audio");
        AudioTab.left = _bounds.x + PADDING;

        // The signed-out label key is the Android variant.
        if ( !AchievementManager.IsUserAuthenticated() )
        {
            ViewAchievements.text = UILoc.Localize("ViewAchievementsOff_Android");
        }
        else
        {
            ViewAchievements.text = UILoc.Localize("ViewAchievementsOn");
        }

        VersionTab.text = UILoc.Localize("Version");
        VersionNumber.text = GameManager.Version;

        // Refreshes the ON and OFF text of the toggles in the new language; UpdateAudioOptions
        // returns early without an AudioManager.
        UpdateAudioOptions();
    }

    protected override void FitToScreen()
    {
        // Worked example: with a RelativeSize.x of 720, padding is 48, _outer is 672, _inner is
        // 624, and each audio toggle is (624 - 24) * 0.5 = 300 wide.
        float padding = PADDING * 2f;

        _bounds = UIManager.RelativeBounds;
        _outer = UIManager.RelativeSize.x - padding;
        _inner = _outer - padding;

        OptionEN.width = _inner;
        OptionFR.width = _inner;
        OptionIT.width = _inner;
        OptionDE.width = _inner;
        OptionES.width = _inner;

        ViewAchievements.width = _outer;
        SNSFacebook.width = _outer;
        SNSTwitter.width = _outer;
        SNSYouTube.width = _outer;

        float w = (_inner - PADDING) * 0.5f;
        ToggleMusic.width = w;
        // The two toggles sit side by side, each inset 12 from its own edge of the row.
        ToggleMusic.left = 12f;

        ToggleSFX.width = w;
        ToggleSFX.right = -12f;

        // frame is full width
        LanguageFrame.transform.localScale = new Vector3(_outer, LanguageFrame.transform.localScale.y, LanguageFrame.transform.localScale.z);

        // Resets the scroll position, then clamps it inside the resized content.
        DragPanel.ResetPosition();
        DragPanel.RestrictWithinBounds(true);
    }
}
