using UnityEngine;

/// <summary>
/// Base of every screen. UIManager puts a panel on screen with Intro and takes it off with Outro;
/// a panel off screen stays active, so its coroutines and its objects go on.
/// </summary>
public class RGUIPanel : MonoBehaviour
{
	private bool _onScreen;
	public bool OnScreen
	{
		get { return _onScreen; }
	}

	void Awake()
	{
		OnAwake();
	}

	void Start()
	{
		OnStart();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	public virtual void Intro(bool instant)
	{
		_onScreen = true;
	}

	public virtual void Outro(bool instant)
	{
		_onScreen = false;
	}

	public virtual void Localize()
	{
	}

	protected virtual void FitToScreen()
	{
	}

	protected void log(string info)
	{
		Welderix.Util.Debug.Log(name + ": " + info, Welderix.Util.Debug.Channel.UI);
	}
}
