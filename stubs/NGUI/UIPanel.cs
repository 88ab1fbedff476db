// Stand-in for NGUI's UIPanel: the widgets under it are drawn clipped to clipRange (centre x, y,
// width, height).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}
