using UnityEngine;

using Welderix.Util;

/// <summary>
/// The start of the game: loads the saved language and the save data, then has the UI show the
/// splash.
/// </summary>
public class GameManager : MonoBehaviour
{
	public static PlayerSaveData SaveData { get; private set; }

	public static string Version
	{
		get { return "1.0.0"; }
	}

	/// <summary>
	/// PanelSplash.OnContinue marks the gender step as done when a login is stored.
	/// </summary>
	public static bool IsLoginCached()
	{
		return PlayerPrefs.GetInt("GenderSelected", 0) == 1;
	}

	void Awake()
	{
		UILoc.Load(PlayerPrefs.GetString("Language", Language.ENGLISH_US));
		SaveData = PlayerSaveData.Load();
	}

	void Start()
	{
		MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.SPLASH));
	}
}
