using UnityEngine;

public static class DebugLogger
{
    public static void Log(object message)
    {
        // Unity logs the object's ToString text, so any value can be passed.
        Debug.Log(message);
    }
}
