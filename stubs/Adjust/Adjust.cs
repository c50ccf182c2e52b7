// Stand-in for the Adjust analytics SDK (com.adjust.sdk): records each tracked event in
// Adjust.TrackedEvents and logs it through Debug.Log instead of sending it.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public string EventToken { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string TransactionId { get; private set; }

        public AdjustEvent(string eventToken) { EventToken = eventToken; }

        public void setRevenue(double amount, string currency) { Revenue = amount; Currency = currency; }

        public void setTransactionId(string transactionId) { TransactionId = transactionId; }
    }

    public static class Adjust
    {
        /// <summary>Every event tracked so far, oldest first (the host and tests read and clear it).</summary>
        public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (adjustEvent == null) throw new ArgumentNullException("adjustEvent");
            TrackedEvents.Add(adjustEvent);
            Debug.Log("Adjust event " + adjustEvent.EventToken + (adjustEvent.Revenue.HasValue
                ? " revenue " + adjustEvent.Revenue.Value.ToString(CultureInfo.InvariantCulture) + " " + adjustEvent.Currency : ""));
        }
    }
}
