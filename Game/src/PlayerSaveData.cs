using UnityEngine;
using System;

/// <summary>
/// The player's saved coins, arrows and tutorial flags. Read from PlayerPrefs when loaded and
/// written back by Save; a new player starts with the defaults below.
/// </summary>
public class PlayerSaveData
{
	private const int DEFAULT_COINS = 1000;
	private const int DEFAULT_RUE = 10;
	private const int DEFAULT_PRIMROSE = 5;
	private const int DEFAULT_KATNISS = 0;

	public static event Action CoinsUpdatedEvent;
	public static event Action RueArrowsUpdatedEvent;
	public static event Action PrimroseArrowsUpdatedEvent;
	public static event Action KatnissArrowsUpdatedEvent;

	private int _coins;
	private int _rue;
	private int _primrose;
	private int _katniss;

	public bool TutorialRunning { get; set; }
	public bool TutorialSpinMiniGame { get; set; }

	public static PlayerSaveData Load()
	{
		PlayerSaveData data = new PlayerSaveData();
		data._coins = PlayerPrefs.GetInt("Coins", DEFAULT_COINS);
		data._rue = PlayerPrefs.GetInt("RueArrows", DEFAULT_RUE);
		data._primrose = PlayerPrefs.GetInt("PrimroseArrows", DEFAULT_PRIMROSE);
		data._katniss = PlayerPrefs.GetInt("KatnissArrows", DEFAULT_KATNISS);
		data.TutorialRunning = PlayerPrefs.GetInt("TutorialRunning", 0) == 1;
		data.TutorialSpinMiniGame = PlayerPrefs.GetInt("TutorialSpinMiniGame", 1) == 1;
		return data;
	}

	public int GetCoins()
	{
		return _coins;
	}

	public int GetArrowCount(TargetManager.ArrowType type)
	{
		switch (type)
		{
			case TargetManager.ArrowType.Rue: return _rue;
			case TargetManager.ArrowType.Primrose: return _primrose;
			default: return _katniss;
		}
	}

	/// <summary>
	/// False, and nothing spent, when the coins are short.
	/// </summary>
	public bool SpendCoins(int amount)
	{
		if (amount > _coins)
			return false;

		_coins -= amount;
		if (CoinsUpdatedEvent != null)
			CoinsUpdatedEvent();
		return true;
	}

	/// <summary>
	/// Writes everything to PlayerPrefs; flush also writes PlayerPrefs to disk.
	/// </summary>
	public void Save(bool flush)
	{
		PlayerPrefs.SetInt("Coins", _coins);
		PlayerPrefs.SetInt("RueArrows", _rue);
		PlayerPrefs.SetInt("PrimroseArrows", _primrose);
		PlayerPrefs.SetInt("KatnissArrows", _katniss);
		PlayerPrefs.SetInt("TutorialRunning", TutorialRunning ? 1 : 0);
		PlayerPrefs.SetInt("TutorialSpinMiniGame", TutorialSpinMiniGame ? 1 : 0);
		if (flush)
			PlayerPrefs.Save();
	}
}
