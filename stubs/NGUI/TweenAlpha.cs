// Stand-in for NGUI's TweenAlpha: moves a widget's alpha to a value over a duration, frame by
// frame. As NGUI's tweens do by default, it runs on real time, so a paused game still fades.
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
	public float from;
	public float to;
	public float duration;

	UIWidget _widget;
	float _start;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = go.GetComponent<TweenAlpha>();
		if (tween == null)
			tween = go.AddComponent<TweenAlpha>();
		tween._widget = go.GetComponent<UIWidget>();
		tween.from = tween._widget != null ? tween._widget.alpha : alpha;
		tween.to = alpha;
		tween.duration = duration;
		tween._start = Time.realtimeSinceStartup;
		tween.enabled = true;
		if (duration <= 0f)
			tween.Sample(1f);
		return tween;
	}

	void Update()
	{
		Sample(duration > 0f ? (Time.realtimeSinceStartup - _start) / duration : 1f);
	}

	void Sample(float factor)
	{
		factor = Mathf.Clamp01(factor);
		if (_widget != null)
			_widget.alpha = Mathf.Lerp(from, to, factor);
		if (factor >= 1f)
			enabled = false;
	}
}
