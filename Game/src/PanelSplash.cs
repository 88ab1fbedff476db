using UnityEngine;
using System.Collections;
using System.Text;
using Welderix.Util;
 
public class PanelSplash : RGUIPanel
{
	public UITexture Background;
	public UISprite Nameplate;
	public UILabel Label;
	
	static bool _bIsFinished = false;
	public static bool IsFinished
	{
		get { return _bIsFinished; }
	}

	public override void Localize ()
	{
		Label.text = UILoc.Localize("COPYRIGHT");
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();

		Localize ();
		
	}
	
	public override void Intro (bool instant)
	{
		Nameplate.alpha = 0; 
		Label.alpha = 0; 
		
		base.Intro (instant);
		
		StartCoroutine ("animate");
	}
	
	IEnumerator animate ()
	{
		// Polls every frame until the atlas is ready, so the one-second wait and the fade-in only
		// start after that.
		while (!UIManager.Instance.AtlasInitialized)
			yield return 0;

		log ("Splash Animate!");
		
		yield return new WaitForSeconds(1f);
		
		TweenAlpha.Begin(Nameplate.gameObject, 0.75f, 1f);
		TweenAlpha.Begin(Label.gameObject, 0.75f, 1f);
		// Tapping to continue becomes possible only once the fade begins.
		UIEventListener.Get(Background.gameObject).onClick = OnContinue;
        		
		// About 3.25 seconds after the atlas loads, the splash moves on by itself.
		yield return new WaitForSeconds(2.25f);
		
		log ("Splash Transitioning!");
		OnContinue();
	}
	
	void OnContinue(GameObject g = null)
	{
        string userId = PlayerPrefs.GetString("PB_userId", null);
        string mode = PlayerPrefs.GetString("PB_mode", null);
        // Any stored user id or mode marks gender selection as done, and the preferences are saved
        // right away.
        if (!string.IsNullOrEmpty(userId) || !string.IsNullOrEmpty(mode))
        {
            PlayerPrefs.SetInt("GenderSelected", 1);
            PlayerPrefs.Save();
        }
        UIManager.PanelState panel;
        // A cached login goes to the main menu; otherwise the next panel is gender selection.
        if (GameManager.IsLoginCached())
            panel = UIManager.PanelState.MAIN_MENU;
        else
            panel = UIManager.PanelState.SELECT_GENDER;
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), panel));
    }
}
