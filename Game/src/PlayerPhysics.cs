using UnityEngine;

/// <summary>
/// The player's movement in the run; UnitDistance is the distance run so far.
/// </summary>
public class PlayerPhysics : MonoBehaviour
{
    public int UnitDistance;

    /// <summary>
    /// Game time runs again after a pause.
    /// </summary>
    public void ContinueRunFromPause()
    {
        Time.timeScale = 1f;
    }
}
