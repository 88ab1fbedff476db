using UnityEngine;

/// <summary>
/// The opponent's box on the pause screen of a match; hidden in a free run.
/// </summary>
public class HUDVersusInfo : MonoBehaviour
{
    public UILabel OpponentName;

    public void IntroPause()
    {
        PB_User opponent = PersistentData.Opponent;

        gameObject.SetActive(opponent != null);
        if (opponent != null)
        {
            OpponentName.text = opponent.first_name;
        }
    }
}
