using UnityEngine;

/// <summary>
/// State of the level: before the run, in the run, paused.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public enum LevelState
    {
        PRE_GAME,
        GAME,
        PAUSE
    }

    public static LevelManager Instance { get; private set; }

    public bool isGamePaused;

    private LevelState _state = LevelState.PRE_GAME;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// False when the level is already in that state; otherwise moves to it. Pausing stops game
    /// time; time runs again from PlayerPhysics.ContinueRunFromPause.
    /// </summary>
    public bool AttemptStateChange(LevelState state)
    {
        if (_state == state)
            return false;

        _state = state;
        isGamePaused = state == LevelState.PAUSE;
        if (isGamePaused)
            Time.timeScale = 0f;

        return true;
    }
}
