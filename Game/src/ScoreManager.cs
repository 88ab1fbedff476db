using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Score of the run and the bonuses rolled for it.
/// </summary>
public static class ScoreManager
{
    /// <summary>
    /// Chance that a rolled bonus comes upgraded.
    /// </summary>
    private const float UPGRADE_CHANCE = 0.1f;
    private const int BONUS_COUNT = 3;

    public static List<ScoreBonus> ActiveBonus = new List<ScoreBonus>();

    public static int Score;

    /// <summary>
    /// Rolls three bonuses of different types at random, each with a small chance of coming
    /// upgraded.
    /// </summary>
    public static void InitializeBonus()
    {
        Array types = Enum.GetValues(typeof(ScoreBonus.BonusType));
        List<ScoreBonus> rolled = new List<ScoreBonus>();

        while (rolled.Count < BONUS_COUNT)
        {
            ScoreBonus.BonusType type = (ScoreBonus.BonusType)types.GetValue(UnityEngine.Random.Range(0, types.Length));
            if (rolled.Exists(b => b.Type == type))
                continue;

            rolled.Add(new ScoreBonus(type, UnityEngine.Random.value < UPGRADE_CHANCE));
        }

        ActiveBonus = rolled;
    }
}
