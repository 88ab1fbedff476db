using UnityEngine;
using Welderix.Util;

/// <summary>
/// The navbar's menu: one entry for each option of the mask, in Index order; choosing an entry
/// navigates to its option's state.
/// </summary>
public class PopupList : MonoBehaviour
{
	/// <summary>
	/// A closed set of menu options, each a distinct bit of the mask, with its label key and the
	/// state it leads to.
	/// </summary>
	public sealed class Option
	{
		private Option(int value, string label, UIManager.PanelState state)
		{
			Value = value;
			Label = label;
			State = state;
		}

		public int Value { get; private set; }
		public string Label { get; private set; }
		public UIManager.PanelState State { get; private set; }

		public static readonly Option ARROW_CRAFT	= new Option(1 << 0, "ArrowCraft", UIManager.PanelState.ARROW_CRAFT);
		public static readonly Option ATTRB_CRAFT	= new Option(1 << 1, "AttributeCraft", UIManager.PanelState.ATTRB_CRAFT);
		public static readonly Option SETTINGS		= new Option(1 << 2, "Settings", UIManager.PanelState.SETTINGS);
		public static readonly Option REDEEM_CODE	= new Option(1 << 3, "RedeemCode", UIManager.PanelState.REDEEM_CODE);
		public static readonly Option CREATE_MATCH	= new Option(1 << 4, "CreateMatch", UIManager.PanelState.CREATE_MATCH);
		public static readonly Option FREE_RUN		= new Option(1 << 5, "FreeRun", UIManager.PanelState.FREE_RUN);
		public static readonly Option COIN_STORE	= new Option(1 << 6, "CoinStore", UIManager.PanelState.COIN_STORE);

		public static readonly Option[] Index = { ARROW_CRAFT, ATTRB_CRAFT, SETTINGS, REDEEM_CODE, CREATE_MATCH, FREE_RUN, COIN_STORE };

		public static explicit operator int(Option option)
		{
			return option.Value;
		}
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
	/// Relabels the entries in the language loaded now.
	/// </summary>
	public void Localize()
	{
		foreach (Transform entry in transform)
			entry.GetComponent<UILabel>().text = UILoc.Localize(entry.name);
	}

	/// <summary>
	/// Replaces the entries; each is named after its option's label key.
	/// </summary>
	public void Populate(int mask)
	{
		foreach (Transform entry in transform)
			Destroy(entry.gameObject);

		foreach (Option option in Option.Index)
		{
			if ((mask & (int)option) == 0)
				continue;

			GameObject entry = new GameObject(option.Label);
			entry.transform.parent = transform;
			entry.AddComponent<UILabel>().text = UILoc.Localize(option.Label);

			UIManager.PanelState state = option.State;
			UIEventListener.Get(entry).onClick = delegate(GameObject g)
			{
				UIManager.PlayAudio(UIManager.Audio.MENU);
				MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), state));
			};
		}
	}
}
