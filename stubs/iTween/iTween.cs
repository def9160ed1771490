// Stand-in for iTween: ValueTo tweens a value (float, Vector2, Vector3 or Color) from "from" to "to" over
// "time" seconds on the engine's frames, sending "onupdate" with each value and "oncomplete" at the end to
// their targets (the tweened object unless "onupdatetarget"/"oncompletetarget" name another); Stop ends
// every tween on an object.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private Hashtable args;
    private float elapsed;

    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.args = args;
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>()) {
            Destroy(tween);
        }
    }

    private void Update()
    {
        if (args == null) {
            return;
        }
        float time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        elapsed += Time.deltaTime;
        float t = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        Send("onupdate", "onupdatetarget", Lerp(args["from"], args["to"], t));
        if (t >= 1f) {
            Hashtable done = args;
            args = null;
            Destroy(this);
            Send(done, "oncomplete", "oncompletetarget", null);
        }
    }

    private void Send(string method, string targetKey, object value)
    {
        Send(args, method, targetKey, value);
    }

    private void Send(Hashtable table, string method, string targetKey, object value)
    {
        string name = table[method] as string;
        if (string.IsNullOrEmpty(name)) {
            return;
        }
        GameObject receiver = table[targetKey] as GameObject ?? gameObject;
        receiver.SendMessage(name, value, SendMessageOptions.DontRequireReceiver);
    }

    private static object Lerp(object from, object to, float t)
    {
        if (from is Vector2) {
            return Vector2.Lerp((Vector2)from, (Vector2)to, t);
        }
        if (from is Vector3) {
            return Vector3.Lerp((Vector3)from, (Vector3)to, t);
        }
        if (from is Color) {
            return Color.Lerp((Color)from, (Color)to, t);
        }
        return Mathf.Lerp(Convert.ToSingle(from), Convert.ToSingle(to), t);
    }
}
