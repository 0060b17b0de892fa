/*
 * Stores animation keyframe tracks for several 2D transform and colour properties and samples them
 * at a given time. Each track is an array of Value keys that is expected to be in ascending time
 * order. Each Eval method runs the same piecewise-linear search on its own track, falling back to
 * a per-property default when the track is empty. Length, IsValid, TintIsValid and IsAlphaValid
 * report which tracks hold keys, and each of them checks a different subset of tracks.
 */
using UnityEngine;

/// <summary>
/// One keyframe: the property value to reach at a given time.
/// </summary>
[System.Serializable]
public class Value
{
    [SerializeField]
    public float value;

    [SerializeField]
    public float time;

    public Value(float value, float time)
    {
        this.value = value;
        this.time = time;
    }
}

/// <summary>
/// Serializable set of keyframe tracks; an empty array means the property is not animated and takes
/// the default of its Eval method.
/// </summary>
[System.Serializable]
public class Tween
{
    [SerializeField]
    public Value[] motionX = new Value[0];

    [SerializeField]
    public Value[] motionY = new Value[0];

    [SerializeField]
    public Value[] rotation = new Value[0];

    [SerializeField]
    public Value[] scaleX = new Value[0];

    [SerializeField]
    public Value[] scaleY = new Value[0];

    [SerializeField]
    public Value[] skewX = new Value[0];

    [SerializeField]
    public Value[] skewY = new Value[0];

    [SerializeField]
    public bool motionXVisible = true;
    [SerializeField]
    public bool motionYVisible = true;

    [SerializeField]
    public Value[] alpha = new Value[0];

    /// <summary>
    /// EvalTint puts this track's result in the w component; tintr, tintg and tintb supply x, y and
    /// z.
    /// </summary>
    [SerializeField]
    public Value[] tint = new Value[0];

    [SerializeField]
    public Value[] tintr = new Value[0];

    [SerializeField]
    public Value[] tintg = new Value[0];

    [SerializeField]
    public Value[] tintb = new Value[0];

    public Tween() { }

    /// <summary>
    /// Time of the latest final key across the position, rotation, alpha and tint tracks, or -1
    /// when no position or rotation keys exist.
    /// </summary>
    public float Length
    {
        get
        {
            // Alpha and tint keys alone still give -1 here, even though they are counted in the
            // maximum below.
            if (motionX.Length == 0 &&
                motionY.Length == 0 &&
                rotation.Length == 0)
            {
                return -1;
            }

            // An empty array counts as time 0. Scale and skew arrays are not included in the result.
            return Mathf.Max(LastTime(motionX),
                     Mathf.Max(LastTime(motionY),
                     Mathf.Max(LastTime(alpha),
                     Mathf.Max(LastTime(tintr),
                     Mathf.Max(LastTime(tintg),
                     Mathf.Max(LastTime(tintb),
                     Mathf.Max(LastTime(tint),
                     LastTime(rotation))))))));
        }
    }

    /// <summary>
    /// Takes the final element's time, so the result is only the track's end when keys are sorted
    /// by time.
    /// </summary>
    private static float LastTime(Value[] values)
    {
        return values.Length != 0 ? values[values.Length - 1].time : 0;
    }

    /// <summary>
    /// Shared sampler behind EvalTint; the other Eval methods repeat the same steps inline on their
    /// own arrays.
    /// </summary>
    private static float Eval(Value[] values, float t)
    {
        float result = 0;
        if (values.Length != 0)
        {
            // Starting from the last key's value means any t outside every segment, whether before
            // the first key or after the last, yields that value. With keys (0,10), (2,20), (4,0)
            // and t = 5, the result is 0.
            result = values[values.Length - 1].value;
            for (int i = 0; i < values.Length - 1; ++i)
            {
                // Takes the first segment whose closed interval contains t, so at a shared
                // boundary such as t = 2 the earlier segment wins, with delta 1.
                if (values[i].time <= t && t <= values[i + 1].time)
                {
                    if (i + 1 < values.Length)
                    {
                        // Fraction of the way through the segment. With keys (0,10), (2,20), (4,0)
                        // and t = 3, the second segment gives (3-2)/(4-2) = 0.5, and Lerp(20, 0,
                        // 0.5) = 10.
                        float delta = (t - values[i].time) / (values[i + 1].time - values[i].time);
                        result = Mathf.Lerp(values[i].value, values[i + 1].value, delta);
                    }
                    else
                    {
                        result = values[i].value;
                    }
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Looks only at the r, g and b tracks; keys in tint alone do not make this true.
    /// </summary>
    public bool TintIsValid()
    {
        return tintr.Length != 0 || tintg.Length != 0 || tintb.Length != 0;
    }

    /// <summary>
    /// Each channel with no keys evaluates to 0.
    /// </summary>
    public Vector4 EvalTint(float t)
    {
        float r = Eval(tintr, t);
        float g = Eval(tintg, t);
        float b = Eval(tintb, t);
        float a = Eval(tint, t);

        return new Vector4(r, g, b, a);
    }

    /// <summary>
    /// Axes with no keys stay at 0, and z is always 0.
    /// </summary>
    public Vector3 EvalPosition(float t)
    {
        float x = 0;
        float y = 0;

        if (motionX.Length != 0)
        {
            x = motionX[motionX.Length - 1].value;
            for (int i = 0; i < motionX.Length - 1; ++i)
            {
                if (motionX[i].time <= t && t <= motionX[i + 1].time)
                {
                    if (i + 1 < motionX.Length)
                    {
                        float delta = (t - motionX[i].time) / (motionX[i + 1].time - motionX[i].time);
                        x = Mathf.Lerp(motionX[i].value, motionX[i + 1].value, delta);
                    }
                    else
                    {
                        x = motionX[i].value;
                    }
                    break;
                }
            }
        }

        if (motionY.Length != 0)
        {
            y = motionY[motionY.Length - 1].value;
            for (int i = 0; i < motionY.Length - 1; ++i)
            {
                if (motionY[i].time <= t && t <= motionY[i + 1].time)
                {
                    if (i + 1 < motionY.Length)
                    {
                        float delta = (t - motionY[i].time) / (motionY[i + 1].time - motionY[i].time);
                        y = Mathf.Lerp(motionY[i].value, motionY[i + 1].value, delta);
                    }
                    else
                    {
                        y = motionY[i].value;
                    }
                    break;
                }
            }
        }

        return new Vector3(x, y, 0);
    }

    public Vector3 EvalScale(float t)
    {
        // Unkeyed axes keep unit scale, and z is always 1, so an empty track leaves size
        // unchanged.
        float x = 1;
        float y = 1;


        if (scaleX.Length != 0)
        {
            x = scaleX[scaleX.Length - 1].value;
            for (int i = 0; i < scaleX.Length - 1; ++i)
            {
                if (scaleX[i].time <= t && t <= scaleX[i + 1].time)
                {
                    if (i + 1 < scaleX.Length)
                    {
                        float delta = (t - scaleX[i].time) / (scaleX[i + 1].time - scaleX[i].time);
                        x = Mathf.Lerp(scaleX[i].value, scaleX[i + 1].value, delta);
                    }
                    else
                    {
                        x = scaleX[i].value;
                    }
                    break;
                }
            }
        }

        if (scaleY.Length != 0)
        {
            y = scaleY[scaleY.Length - 1].value;
            for (int i = 0; i < scaleY.Length - 1; ++i)
            {
                if (scaleY[i].time <= t && t <= scaleY[i + 1].time)
                {
                    if (i + 1 < scaleY.Length)
                    {
                        float delta = (t - scaleY[i].time) / (scaleY[i + 1].time - scaleY[i].time);
                        y = Mathf.Lerp(scaleY[i].value, scaleY[i + 1].value, delta);
                    }
                    else
                    {
                        y = scaleY[i].value;
                    }
                    break;
                }
            }
        }

        return new Vector3(x, y, 1);
    }

    /// <summary>
    /// Defaults to 0 when the track is empty; the result is returned in whatever units the keys
    /// store.
    /// </summary>
    public float EvalRotation(float t)
    {
        float result = 0;
        if (rotation.Length != 0)
        {
            result = rotation[rotation.Length - 1].value;
            for (int i = 0; i < rotation.Length - 1; ++i)
            {
                if (rotation[i].time <= t && t <= rotation[i + 1].time)
                {
                    if (i + 1 < rotation.Length)
                    {
                        float delta = (t - rotation[i].time) / (rotation[i + 1].time - rotation[i].time);
                        result = Mathf.Lerp(rotation[i].value, rotation[i + 1].value, delta);
                    }
                    else
                    {
                        result = rotation[i].value;
                    }
                    break;
                }
            }
        }
        return result;
    }

    public float EvalAlpha(float t)
    {
        // Defaults to fully opaque (1) when no alpha keys exist.
        float result = 1;

        if (alpha.Length != 0)
        {
            result = alpha[alpha.Length - 1].value;
            for (int i = 0; i < alpha.Length - 1; ++i)
            {
                if (alpha[i].time <= t && t <= alpha[i + 1].time)
                {
                    if (i + 1 < alpha.Length)
                    {
                        float delta = (t - alpha[i].time) / (alpha[i + 1].time - alpha[i].time);
                        result = Mathf.Lerp(alpha[i].value, alpha[i + 1].value, delta);
                    }
                    else
                    {
                        result = alpha[i].value;
                    }
                    break;
                }
            }
        }
        return result;
    }

    public bool IsAlphaValid()
    {
        return alpha.Length != 0;
    }

    /// <summary>
    /// True when any position, rotation, scale or alpha track has keys; tint and skew tracks are
    /// not considered.
    /// </summary>
    public bool IsValid()
    {
        return motionX.Length != 0 ||
            motionY.Length != 0 ||
            rotation.Length != 0 ||
            scaleX.Length != 0 ||
            scaleY.Length != 0 ||
            alpha.Length != 0;
    }
};
