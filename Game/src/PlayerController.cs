using UnityEngine;

/// <summary>
/// The player of the run.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance { get; private set; }

    public PlayerPhysics playerPhysics;

    void Awake()
    {
        Instance = this;
    }
}
