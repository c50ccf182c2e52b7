using UnityEngine;
using com.adjust.sdk;

public class AdjustManager : MonoBehaviour {

	/// <summary>
	/// Tracks a plain event by its token.
	/// </summary>
	public static void SendEvent(string id, string info = "")
    {
        AdjustEvent adjustEvent = new AdjustEvent(id);
        if(!string.IsNullOrEmpty(info))
        {
        }

        Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Currency defaults to USD. A transaction id is attached only when it is non-empty.
    /// </summary>
    public static void SendEvent(string id, double value, string transactionID = "", string currency = "USD")
    {
        AdjustEvent adjustEvent = new AdjustEvent(id);
        adjustEvent.setRevenue(value, currency);
        if (!string.IsNullOrEmpty(transactionID))
        {
            adjustEvent.setTransactionId(transactionID);
        }
        Adjust.trackEvent(adjustEvent);
    }
}
