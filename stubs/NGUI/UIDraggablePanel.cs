// Stand-in for NGUI's UIDraggablePanel: a clipped panel whose content the player drags. Nothing
// is dragged here, so the content stays where it is placed and is always within bounds.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public UIPanel panel;

	public void ResetPosition() { }

	public bool RestrictWithinBounds(bool instant) { return false; }
}
