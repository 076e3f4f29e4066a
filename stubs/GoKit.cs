// Stand-in for GoKit's tweens (written for this project, not GoKit's code): Transform.positionTo moves
// the position from where it is to the target over the duration, a step each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class GoTween
{
    static readonly List<GoTween> tweens = new List<GoTween>();
    readonly Transform target;
    readonly Vector3 from, to;
    readonly float duration, start = Time.time;

    static GoTween() => Application.onBeforeRender += () => tweens.RemoveAll(tween => !tween.Step());

    internal GoTween(Transform target, float duration, Vector3 to)
    {
        this.target = target;
        this.duration = duration;
        this.from = target.position;
        this.to = to;
        tweens.Add(this);
    }

    /// <summary>False once the tween has ended, or its transform is destroyed.</summary>
    bool Step()
    {
        if (target == null)
            return false;
        var t = Math.Min(1, (Time.time - start) / duration);
        target.position = Vector3.Lerp(from, to, t);
        return t < 1;
    }
}

public static class GoKitTweenExtensions
{
    public static GoTween positionTo(this Transform self, float duration, Vector3 endValue) => new GoTween(self, duration, endValue);
}
