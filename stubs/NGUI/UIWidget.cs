// Stand-in for NGUI's UIWidget, the base of the toolkit's drawn parts: a colour and its alpha.
// There is no renderer; what a widget shows is its state.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}
