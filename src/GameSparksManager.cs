using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;

/// <summary>
/// The game's link to the GameSparks backend: sign-in, display names, log events and the challenge
/// messages. It sits in the intro scene and is kept across scene loads, so the session and the
/// handlers hooked to it outlive the playground reloads.
/// </summary>
public class GameSparksManager : Singleton<GameSparksManager>
{
    /// <summary>
    /// Also the order of the display name choices: 0 default, 1 Facebook, 2 Google Play.
    /// </summary>
    public enum AuthenticationTypes { DEVICE, FACEBOOK, GPLAY }

    public static Action OnNameUpdated;

    public Action OnLoggedIn;
    public Action<GSMessage> OnReceivedChallengeStarted;
    public Action<GSMessage> OnReceivedChallengeTurnTaken;
    public Action<bool, GSMessage> OnGameOver;
    public Action<GSMessage> OnMatchNotFound;

    private string playerID;
    // How the running session was signed in; null while there is none.
    private AuthenticationTypes? sessionType;

    public string PlayerID { get { return playerID; } }

    /// <summary>
    /// The name picked with DisplayNameIndex; "Player" while that sign-in has given no name.
    /// </summary>
    public string DisplayName
    {
        get
        {
            string name = GetDisplayName((AuthenticationTypes)DisplayNameIndex);
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }
    }

    /// <summary>
    /// Saved per player. Setting it raises OnNameUpdated; telling the server is up to the caller.
    /// </summary>
    public int DisplayNameIndex
    {
        get { return PlayerPrefs.GetInt(playerID + "_displayNameIndex", 0); }
        set
        {
            PlayerPrefs.SetInt(playerID + "_displayNameIndex", value);
            if (OnNameUpdated != null)
            {
                OnNameUpdated();
            }
        }
    }

    void Awake()
    {
        // Only the first manager is kept; a copy in a reloaded intro scene removes itself.
        GameSparksManager current = Ins;
        if (current != null && current != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        ChallengeStartedMessage.Listener = HandleChallengeStarted;
        ChallengeTurnTakenMessage.Listener = HandleChallengeTurnTaken;
        ChallengeWonMessage.Listener = HandleChallengeWon;
        ChallengeLostMessage.Listener = HandleChallengeLost;
        MatchNotFoundMessage.Listener = HandleMatchNotFound;
    }

    #region Authentication
    /// <summary>
    /// Reports a running session at once (the playground scene was reloaded); otherwise signs in
    /// the way chosen last: Facebook when "useFacebook" is set, else the device.
    /// </summary>
    public void Authenticate()
    {
        if (GS.Authenticated && sessionType.HasValue)
        {
            LoggedIn();
            return;
        }

        Authenticate(PlayerPrefs.GetInt("useFacebook", 0) == 1 ? AuthenticationTypes.FACEBOOK : AuthenticationTypes.DEVICE);
    }

    /// <summary>
    /// Signs in this way, or reports at once when the running session already is. OnLoggedIn is
    /// raised when the session has started; when this replaces a running session the scene is
    /// reloaded instead, so the game loads the account afresh.
    /// </summary>
    public void Authenticate(AuthenticationTypes type)
    {
        if (GS.Authenticated && sessionType == type)
        {
            LoggedIn();
            return;
        }

        bool replacesSession = GS.Authenticated && sessionType.HasValue;
        switch (type)
        {
            case AuthenticationTypes.DEVICE:
                new DeviceAuthenticationRequest().Send(response => HandleAuthentication(type, replacesSession, response));
                break;
            case AuthenticationTypes.FACEBOOK:
                new FacebookConnectRequest().Send(response => HandleAuthentication(type, replacesSession, response));
                break;
            case AuthenticationTypes.GPLAY:
                new GooglePlayConnectRequest().Send(response => HandleAuthentication(type, replacesSession, response));
                break;
        }
    }

    private void HandleAuthentication(AuthenticationTypes type, bool replacesSession, AuthenticationResponse response)
    {
        if (response.HasErrors)
        {
            Debug.LogWarning("Sign-in with " + type + " failed: " + response.Errors.JSON);

            // Without a session the game cannot load, so a failed social sign-in falls back to the
            // device.
            if (!GS.Authenticated && type != AuthenticationTypes.DEVICE)
            {
                Authenticate(AuthenticationTypes.DEVICE);
            }
            return;
        }

        playerID = response.UserId;
        sessionType = type;

        // The Facebook choice is what UIAuthenticationButton and Tutorial read; a device sign-in is
        // how the player leaves Facebook.
        if (type == AuthenticationTypes.FACEBOOK)
        {
            PlayerPrefs.SetInt("useFacebook", 1);
        }
        else if (type == AuthenticationTypes.DEVICE)
        {
            PlayerPrefs.SetInt("useFacebook", 0);
        }

        SetDisplayName(type, response.DisplayName);

        if (replacesSession)
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
        else
        {
            LoggedIn();
        }
    }

    private void LoggedIn()
    {
        if (OnLoggedIn != null)
        {
            OnLoggedIn();
        }
    }

    /// <summary>
    /// Ends the session; the next Authenticate signs in with the device.
    /// </summary>
    public void Logout()
    {
        GS.Reset();
        playerID = null;
        sessionType = null;
        PlayerPrefs.SetInt("useFacebook", 0);
    }
    #endregion

    #region Display Names
    /// <summary>
    /// The name the server gave for this sign-in, kept per player from the last time it was used;
    /// empty when it never was.
    /// </summary>
    public string GetDisplayName(AuthenticationTypes type)
    {
        return PlayerPrefs.GetString(playerID + "_displayName_" + type, string.Empty);
    }

    private void SetDisplayName(AuthenticationTypes type, string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            PlayerPrefs.SetString(playerID + "_displayName_" + type, name);
        }

        if (OnNameUpdated != null)
        {
            OnNameUpdated();
        }
    }
    #endregion

    #region Requests
    public void CheckVersion(Action<LogEventResponse> callback)
    {
        JSONObject data = new JSONObject();
        data.Add(AddRequestData("version", Application.version));
        SendLogEvent("CheckVersion", data, callback);
    }

    public void GetAllCards(Action<LogEventResponse> callback)
    {
        SendLogEvent("GetAllCards", null, callback);
    }

    public void GetInventory(Action<LogEventResponse> callback)
    {
        SendLogEvent("GetInventory", null, callback);
    }

    public void GetShops(Action<LogEventResponse> callback)
    {
        SendLogEvent("GetShops", null, callback);
    }

    public void BuyItem(string shopType, string id, int amount, Action<LogEventResponse> callback)
    {
        JSONObject data = new JSONObject();
        data.Add(AddRequestData("shopType", shopType));
        data.Add(AddRequestData("id", id));
        data.Add(AddRequestData("amount", amount));
        SendLogEvent("BuyItem", data, callback);
    }

    /// <summary>
    /// Hands a store purchase to the server, which checks the receipt before it gives the gems.
    /// </summary>
    public void PurchaseProduct(Product product, Action<LogEventResponse> callback)
    {
        JSONObject data = new JSONObject();
        data.Add(AddRequestData("productId", product.definition.id));
        data.Add(AddRequestData("receipt", product.receipt));
        SendLogEvent("PurchaseProduct", data, callback);
    }

    /// <summary>
    /// Asks the server to name a player who has no social sign-in; a name it answers with becomes
    /// the default display name.
    /// </summary>
    public void CheckGameCenterName()
    {
        SendLogEvent("CheckGameCenterName", null, response =>
        {
            if (response.HasErrors || response.ScriptData == null)
                return;

            string name = response.ScriptData.GetString("displayName");
            if (!string.IsNullOrEmpty(name))
            {
                SetDisplayName(AuthenticationTypes.DEVICE, name);
            }
        });
    }
    #endregion

    #region Log Events
    /// <summary>
    /// One event attribute as a one-key object; collect them with JSONObject.Add and pass the list
    /// to SendLogEvent or SendLogChallengeEvent. A null value is left out.
    /// </summary>
    public JSONObject AddRequestData(string key, string value)
    {
        return RequestData(key, value == null ? null : new JSONObject { type = JSONObject.Type.STRING, str = value });
    }

    public JSONObject AddRequestData(string key, int value)
    {
        return RequestData(key, new JSONObject(value.ToString(CultureInfo.InvariantCulture)));
    }

    public JSONObject AddRequestData(string key, bool value)
    {
        return RequestData(key, new JSONObject { type = JSONObject.Type.BOOL, b = value });
    }

    public JSONObject AddRequestData(string key, GSRequestData value)
    {
        return RequestData(key, value == null ? null : new JSONObject(value.JSON));
    }

    private static JSONObject RequestData(string key, JSONObject value)
    {
        JSONObject data = new JSONObject();
        data.AddField(key, value);
        return data;
    }

    public void SendLogEvent(string eventKey, JSONObject data = null, Action<LogEventResponse> callback = null)
    {
        LogEventRequest request = new LogEventRequest().SetEventKey(eventKey);

        foreach (KeyValuePair<string, object> attribute in ReadAttributes(data))
        {
            object value = attribute.Value;
            if (value is string)
                request.SetEventAttribute(attribute.Key, (string)value);
            else if (value is long)
                request.SetEventAttribute(attribute.Key, (long)value);
            else if (value is double)
                request.SetEventAttribute(attribute.Key, (double)value);
            else if (value is bool)
                request.SetEventAttribute(attribute.Key, (bool)value);
            else
                request.SetEventAttribute(attribute.Key, (GSData)value);
        }

        request.Send(callback);
    }

    public void SendLogChallengeEvent(string eventKey, string challengeID, JSONObject data = null, Action<LogChallengeEventResponse> callback = null)
    {
        LogChallengeEventRequest request = new LogChallengeEventRequest().SetEventKey(eventKey).SetChallengeInstanceId(challengeID);

        foreach (KeyValuePair<string, object> attribute in ReadAttributes(data))
        {
            object value = attribute.Value;
            if (value is string)
                request.SetEventAttribute(attribute.Key, (string)value);
            else if (value is long)
                request.SetEventAttribute(attribute.Key, (long)value);
            else if (value is double)
                request.SetEventAttribute(attribute.Key, (double)value);
            else if (value is bool)
                request.SetEventAttribute(attribute.Key, (bool)value);
            else
                request.SetEventAttribute(attribute.Key, (GSData)value);
        }

        request.Send(callback);
    }

    /// <summary>
    /// The fields of data's one-key objects as attribute values: string, long (whole numbers),
    /// double, bool or GSData (objects). Nulls are left out; lists cannot be attributes and are
    /// left out with a warning.
    /// </summary>
    private static List<KeyValuePair<string, object>> ReadAttributes(JSONObject data)
    {
        List<KeyValuePair<string, object>> attributes = new List<KeyValuePair<string, object>>();
        if (data == null || data.list == null)
            return attributes;

        List<JSONObject> items = data.type == JSONObject.Type.OBJECT ? new List<JSONObject> { data } : data.list;
        foreach (JSONObject item in items)
        {
            if (item == null || item.type != JSONObject.Type.OBJECT)
                continue;

            for (int i = 0; i < item.keys.Count; i++)
            {
                JSONObject value = item.list[i];
                object attribute = null;
                switch (value.type)
                {
                    case JSONObject.Type.STRING:
                        attribute = value.str;
                        break;
                    case JSONObject.Type.BOOL:
                        attribute = value.b;
                        break;
                    case JSONObject.Type.NUMBER:
                        // Read from the JSON text, which keeps every digit of a whole number.
                        string number = value.ToString();
                        long whole;
                        if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                            attribute = whole;
                        else
                            attribute = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                        break;
                    case JSONObject.Type.OBJECT:
                        attribute = new GSRequestData(value.ToString());
                        break;
                    case JSONObject.Type.ARRAY:
                        Debug.LogWarning("Event attribute " + item.keys[i] + " is a list and is not sent");
                        break;
                }

                if (attribute != null)
                {
                    attributes.Add(new KeyValuePair<string, object>(item.keys[i], attribute));
                }
            }
        }
        return attributes;
    }
    #endregion

    #region Messages
    private void HandleChallengeStarted(ChallengeStartedMessage message)
    {
        if (OnReceivedChallengeStarted != null)
        {
            OnReceivedChallengeStarted(message);
        }
    }

    private void HandleChallengeTurnTaken(ChallengeTurnTakenMessage message)
    {
        if (OnReceivedChallengeTurnTaken != null)
        {
            OnReceivedChallengeTurnTaken(message);
        }
    }

    private void HandleChallengeWon(ChallengeWonMessage message)
    {
        if (OnGameOver != null)
        {
            OnGameOver(true, message);
        }
    }

    private void HandleChallengeLost(ChallengeLostMessage message)
    {
        if (OnGameOver != null)
        {
            OnGameOver(false, message);
        }
    }

    private void HandleMatchNotFound(MatchNotFoundMessage message)
    {
        if (OnMatchNotFound != null)
        {
            OnMatchNotFound(message);
        }
    }
    #endregion
}
