using UnityEngine;
using System.Collections;

/// <summary>
/// One reel of the pre-run spinner: it holds a bonus and shows it (icon and name) once its spin
/// ends.
/// </summary>
public class SpinBonusItem : MonoBehaviour
{
    const string ICON_PREFIX = "icon_S_";

    public UISprite Background;
    public UISprite Icon;
    public UILabel Label;

    private ScoreBonus _bonus;
    private float _width;
    private bool _upgraded;

    public float width
    {
        get { return _width; }
        set
        {
            _width = value;
            Background.transform.localScale = new Vector3(_width, Background.transform.localScale.y, Background.transform.localScale.z);
        }
    }

    /// <summary>
    /// Setting it draws the bonus; a hidden reel stays hidden until its spin ends.
    /// </summary>
    public ScoreBonus bonus
    {
        get { return _bonus; }
        set
        {
            _bonus = value;
            Icon.spriteName = ICON_PREFIX + _bonus.Type.ToString().ToLower();
            Label.text = _bonus.Upgraded ? _bonus.Type.ToString() + " +" : _bonus.Type.ToString();
        }
    }

    /// <summary>
    /// True once the spin has revealed an upgraded bonus; false while spinning and after Reset.
    /// </summary>
    public bool Upgraded
    {
        get { return _upgraded; }
    }

    public void Spin(float delay)
    {
        hide();
        StartCoroutine("reveal", delay);
    }

    public void Reset()
    {
        hide();
    }

    private void hide()
    {
        StopCoroutine("reveal");
        _upgraded = false;
        Icon.alpha = 0f;
        Label.alpha = 0f;
    }

    IEnumerator reveal(float delay)
    {
        yield return new WaitForSeconds(delay);

        Icon.alpha = 1f;
        Label.alpha = 1f;
        _upgraded = _bonus.Upgraded;
    }
}
