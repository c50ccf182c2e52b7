using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Put this script somewhere where it's never destroyed.
//Usually we call it from our own preloader.
public class PrivacyConsentHandler : MonoBehaviour
{
    /// <summary>
    /// Holds a UserConsentStates member name as a string.
    /// </summary>
    public static string playerPrefKey = "PrivacyConsentGiven";
    private static PrivacyConsentHandler _instance { get; set; }
    /// <summary>
    /// Finds an instance in the scene when none is cached. Returns null if the scene has none.
    /// </summary>
    public static PrivacyConsentHandler instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType(typeof(PrivacyConsentHandler)) as PrivacyConsentHandler;
            }
            return _instance;
        }
    }
    public bool userWithinEU { get; private set; }

    /// <summary>
    /// States are saved by name and read back with Enum.Parse, so renaming a member breaks saved
    /// values.
    /// </summary>
    public enum UserConsentStates
    {
        NotAsked,
        NotNeeded,
        ConsentGivenNo,
        ConsentGivenYes,
        UnknownCountry
    }

    /// <summary>
    /// JsonUtility fills these fields by exact key name, so they must keep the JSON field names.
    /// </summary>
    [System.Serializable]
    public class LocationData
    {
        public string ip;
        public string type;
        public string continent_code;
        public string continent_name;
        public string country_code;
        public string country_name;
        public string region_code;
        public string region_name;
        public string city;
        public string zip;
        public double latitude;
        public double longitude;
        public Location location;
    }

    [System.Serializable]
    public class Location
    {
        public int geoname_id;
        public string capital;
        public List<Language> languages;
        public string country_flag;
        public string country_flag_emoji;
        public string country_flag_emoji_unicode;
        public string calling_code;
        public bool is_eu;
    }

    [System.Serializable]
    public class Language
    {
        public string code;
        public string name;
        public string native;
    }

    private bool waitForInternetConnection;
    public ConsentPopup consentPopup;
    public bool showConsentPopupAutomatically = true;
    private bool adNetworkInitialized;
    private bool gameAnalyticsInitialized;
    private bool willShowConsentPopup;

    //Everything that needs user consent, should be subscribed to PrivacyConsentHandler.OnConsentGiven.
    //Bool shows whether consent is given or not.
    public static Action<bool> OnConsentGiven;

    // Use this for initialization
    // ReSharper disable Unity.PerformanceAnalysis
    void Start()
    {
        // Because a saved refusal is deleted here, a user who said no is asked again on every
        // launch.
        if (PlayerPrefs.GetString(playerPrefKey, string.Empty) == UserConsentStates.ConsentGivenNo.ToString())
        {
            PlayerPrefs.DeleteKey(playerPrefKey); //we delete the consent "key", since we'll need to ask the user again - because we're accepted by the platform.
        }

        // The first handler to start claims the singleton. Later copies destroy their own
        // GameObject.
        if (!_instance)
        {
            _instance = this;
        }

        if (_instance && _instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            // The popup is hidden first so that it only shows if RequestFinished decides it is
            // needed.
            consentPopup.Hide();

            //Make sure we have internet connection before going further
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // Update polls reachability every frame and runs CheckConsent once a connection
                // appears.
                waitForInternetConnection = true;
                return;
            }

            CheckConsent();
        }
    }

    // Update is called once per frame
    // ReSharper disable Unity.PerformanceAnalysis
    void Update()
    {
        if (waitForInternetConnection && Application.internetReachability != NetworkReachability.NotReachable)
        {
            waitForInternetConnection = false;
            CheckConsent();
        }
    }

    /// <summary>
    /// Only NotAsked or UnknownCountry trigger a location lookup. Any other saved state skips the
    /// network.
    /// </summary>
    void CheckConsent()
    {
        //Check if consent is needed
        if (GetSavedUserConsentState() == UserConsentStates.NotAsked || GetSavedUserConsentState() == UserConsentStates.UnknownCountry)
        {
            StartCoroutine(RequestLocationData());
        }
        else
        {
            // A saved ConsentGivenYes or ConsentGivenNo implies an earlier EU lookup.
            if (GetSavedUserConsentState() == UserConsentStates.NotNeeded)
                userWithinEU = false;
            else
                userWithinEU = true;
            ConsentReceived();
        }
    }

    public void ShowConsentPopup()
    {
        // The argument is true for every saved state except NotAsked.
        consentPopup.Show(GetSavedUserConsentState() != UserConsentStates.NotAsked);
    }

    /// <summary>
    /// If an EU result is already waiting, the popup shows now. Otherwise RequestFinished shows it
    /// as soon as the lookup ends.
    /// </summary>
    public void ShowConsentPopupWhenAvailable()
    {
        if (willShowConsentPopup)
        {
            ShowConsentPopup();
        }
        else
        {
            showConsentPopupAutomatically = true;
        }
    }

    /// <summary>
    /// A network error or missing text yields null, which RequestFinished treats as an unknown
    /// country.
    /// </summary>
    IEnumerator RequestLocationData()
    {
        string url = "http://api.ipstack.com/check?access_key=YOUR_IPSTACK_ACCESS_KEY&output=json";

        // Start a download of the given URL
        WWW www = new WWW(url);

        // Wait until the download is done
        yield return www;

        LocationData locationData = null;
        // ReSharper restore Unity.PerformanceAnalysis
        if (www.error == null && www.text != null)
        {
            locationData = JsonUtility.FromJson<LocationData>(www.text);
        }
        else
        {
            Debug.Log("WWW error: " + www.error);
        }

        RequestFinished(locationData);
    }

    /// <summary>
    /// Null data, or an answer without a country (an error object), saves UnknownCountry and
    /// reports consent as true. That state is looked up again on the next launch.
    /// </summary>
    void RequestFinished(LocationData locationData)
    {
        if (locationData == null || string.IsNullOrEmpty(locationData.country_code))
        {
            SaveUserConsentState(UserConsentStates.UnknownCountry);
            ConsentReceived();
            return;
        }
        if (locationData.location.is_eu)
        {
            userWithinEU = true;
        }

        if (userWithinEU)
        {
            // For EU users nothing is saved until a popup button is pressed. If the app closes
            // first, the state stays NotAsked.
            if (showConsentPopupAutomatically)
            {
                ShowConsentPopup();
            }
            else
            {
                willShowConsentPopup = true;
            }
        }
        else
        {
            // NotNeeded is stored so later launches skip the lookup.
            SaveUserConsentState(UserConsentStates.NotNeeded);
            ConsentReceived();
        }
    }

    public void SaveUserConsentState(UserConsentStates state)
    {
        PlayerPrefs.SetString(playerPrefKey, state.ToString());
    }

    public UserConsentStates GetSavedUserConsentState()
    {
        // An empty key is written as NotAsked, so this getter also writes PlayerPrefs. Enum.Parse
        // throws on any string that is not a member name.
        if (PlayerPrefs.GetString(playerPrefKey) == string.Empty)
        {
            SaveUserConsentState(UserConsentStates.NotAsked);
        }
        return (UserConsentStates)Enum.Parse(typeof(UserConsentStates), PlayerPrefs.GetString(playerPrefKey));
    }

    /// <summary>
    /// NotNeeded, ConsentGivenYes and UnknownCountry raise true. Every other state raises false.
    /// Nothing is raised when there are no subscribers.
    /// </summary>
    public void ConsentReceived()
    {
        if (OnConsentGiven != null)
            if (GetSavedUserConsentState() == UserConsentStates.NotNeeded || GetSavedUserConsentState() == UserConsentStates.ConsentGivenYes || GetSavedUserConsentState() == UserConsentStates.UnknownCountry)
            {
                OnConsentGiven(true); //bool is true since consent was given
            }
            else
            {
                OnConsentGiven(false); //bool is false since consent was denied
            }

        if (!adNetworkInitialized)
        {
            adNetworkInitialized = true;
        }
    }
}
