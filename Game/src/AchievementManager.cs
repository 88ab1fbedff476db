using UnityEngine;

/// <summary>
/// Achievements through the Google Play Games sign-in. The signed-in state follows the sign-in
/// service's events.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    public static AchievementManager Instance { get; private set; }

    private static bool _authenticated;

    void Awake()
    {
        Instance = this;
        _authenticated = false;

        GPGManager.authenticationSucceededEvent += OnAuthenticationSucceeded;
        GPGManager.authenticationFailedEvent += OnAuthenticationFailed;
        GPGManager.userSignedOutEvent += OnUserSignedOut;
    }

    void OnDestroy()
    {
        GPGManager.authenticationSucceededEvent -= OnAuthenticationSucceeded;
        GPGManager.authenticationFailedEvent -= OnAuthenticationFailed;
        GPGManager.userSignedOutEvent -= OnUserSignedOut;
        _authenticated = false;
    }

    public static bool IsUserAuthenticated()
    {
        return _authenticated;
    }

    /// <summary>
    /// Asks the sign-in service to show its achievements screen; false when nobody is signed in.
    /// </summary>
    public static bool ShowAchievementUI()
    {
        if (!_authenticated)
            return false;
        GPGManager.showAchievements();
        return true;
    }

    public void AuthenticateUser()
    {
        GPGManager.authenticate();
    }

    private void OnAuthenticationSucceeded(string userId)
    {
        _authenticated = true;
    }

    private void OnAuthenticationFailed(string error)
    {
        _authenticated = false;
    }

    private void OnUserSignedOut()
    {
        _authenticated = false;
    }
}
