using System;

/// <summary>
/// What a popup shows: a title and a description (string keys), an optional image and its
/// buttons. UIManager shows one popup at a time, the highest priority first.
/// </summary>
public class PopupData
{
	public enum Priority
	{
		UI,
		SYSTEM
	}

	public class Button
	{
		public readonly string Label;
		public readonly bool Localized;
		public readonly string Icon;
		public readonly string Sound;
		public readonly Action Action;

		public Button(string label, bool localized, string icon, string sound, Action action)
		{
			Label = label;
			Localized = localized;
			Icon = icon;
			Sound = sound;
			Action = action;
		}
	}

	public readonly string Title;
	public readonly string Description;
	public readonly bool Localized;
	public readonly string Image;
	public readonly Button[] Buttons;
	public readonly Priority PopupPriority;
	public readonly bool CloseButton;

	public PopupData(string title, string description, bool localized, string image, Button[] buttons, Priority priority, bool closeButton)
	{
		Title = title;
		Description = description;
		Localized = localized;
		Image = image;
		Buttons = buttons;
		PopupPriority = priority;
		CloseButton = closeButton;
	}

	public static readonly PopupData NO_INTERNET = new PopupData("NoInternet", "NoInternetDesc", true, string.Empty,
		new Button[] { new Button("OK", true, null, null, null) }, Priority.SYSTEM, false);

	public static readonly PopupData SERVER_ERROR = new PopupData("ServerError", "ServerErrorDesc", true, string.Empty,
		new Button[] { new Button("OK", true, null, null, null) }, Priority.SYSTEM, false);

	/// <summary>
	/// The first button takes the action the caller gives (the coin store); the second closes.
	/// </summary>
	public static readonly PopupData INSUFFICIENT_COINS = new PopupData("InsufficientCoins", "InsufficientCoinsDesc", true, string.Empty,
		new Button[] { new Button("AddCoins", true, null, null, null), new Button("Cancel", true, null, null, null) }, Priority.UI, false);
}
