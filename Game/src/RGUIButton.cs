using UnityEngine;
using System.Collections;

/// <summary>
/// A button of the UI: a base sprite, an icon and a label. Its width is set, or follows its text
/// plus textPadding; left, right, top and x place that edge, or the centre, by moving the button.
/// A disabled button ignores taps.
/// </summary>
public class RGUIButton : MonoBehaviour
{
	/// <summary>
	/// Width of one character of the label and height of a button, in the UI's units.
	/// </summary>
	private const float CHAR_WIDTH = 20f;
	private const float HEIGHT = 80f;

	public UILabel Label;
	public UISprite Icon;
	public UISprite BaseSprite;

	public Vector4 textPadding = new Vector4(20f, 10f, 20f, 10f);

	public bool isEnabled = true;

	private float _width;
	private bool _pressed;
	private string _defaultBaseSprite;
	private string _pressedBaseSprite;

	public string text
	{
		get { return Label.text; }
		set { Label.text = value; }
	}

	public string iconName
	{
		get { return Icon.spriteName; }
		set { Icon.spriteName = value; }
	}

	public string DefaultBaseSprite
	{
		get { return _defaultBaseSprite; }
		set { _defaultBaseSprite = value; drawBase(); }
	}

	public string PressedBaseSprite
	{
		get { return _pressedBaseSprite; }
		set { _pressedBaseSprite = value; drawBase(); }
	}

	public bool pressed
	{
		get { return _pressed; }
		set { _pressed = value; drawBase(); }
	}

	/// <summary>
	/// A button never given a width is as wide as its text and padding.
	/// </summary>
	public float width
	{
		get { return _width > 0 ? _width : textPadding.x + text.Length * CHAR_WIDTH + textPadding.z; }
		set { _width = value; }
	}

	public float x
	{
		get { return transform.localPosition.x; }
		set { Vector3 p = transform.localPosition; p.x = value; transform.localPosition = p; }
	}

	public float left
	{
		get { return x - width * 0.5f; }
		set { x = value + width * 0.5f; }
	}

	public float right
	{
		get { return x + width * 0.5f; }
		set { x = value - width * 0.5f; }
	}

	public float top
	{
		get { return transform.localPosition.y + HEIGHT * 0.5f; }
		set { Vector3 p = transform.localPosition; p.y = value - HEIGHT * 0.5f; transform.localPosition = p; }
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Scales the button to the given size after the delay.
	/// </summary>
	public void Pulse(float scale, float delay)
	{
		StartCoroutine(pulse(scale, delay));
	}

	IEnumerator pulse(float scale, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		transform.localScale = Vector3.one * scale;
	}

	private void drawBase()
	{
		BaseSprite.spriteName = _pressed ? _pressedBaseSprite : _defaultBaseSprite;
	}
}
