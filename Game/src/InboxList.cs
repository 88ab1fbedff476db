using UnityEngine;

/// <summary>
/// The navbar's inbox list. Its messages come from the backend screens, which are not in this
/// code; the navbar only hides it.
/// </summary>
public class InboxList : MonoBehaviour
{
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
