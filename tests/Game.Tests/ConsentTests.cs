/*
 * Checks the intro's privacy consent flow with the location lookup answered locally. A module
 * initializer starts a loopback TCP listener and makes it the default HttpClient proxy. Serve then
 * answers every lookup with whatever JSON LocationService.Answer holds at that moment. Each test
 * sets Answer, boots the game with Game.Boot, drives it through Play.Run commands, and checks the
 * consent state saved in PlayerPrefs against what the screen shows. Answer is static and shared,
 * so Dispose puts the non-EU answer back after every test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Answers the intro's location lookup (PrivacyConsentHandler's WWW, an HttpClient) on 127.0.0.1:
/// set as the default proxy when the test assembly loads, before any test boots the intro, so no
/// test reaches the remote service.
/// </summary>
public static class LocationService
{
    public const string NotInEU = "{\"ip\":\"192.0.2.1\",\"country_code\":\"US\",\"location\":{\"is_eu\":false}}";
    public const string InEU = "{\"ip\":\"192.0.2.2\",\"country_code\":\"DE\",\"location\":{\"is_eu\":true}}";
    public const string Refused = "{\"success\":false,\"error\":{\"code\":101,\"type\":\"invalid_access_key\"}}";

    /// <summary>The JSON answered; null answers a server error.</summary>
    public static string Answer = NotInEU;

    /// <summary>
    /// ModuleInitializer runs this when the test assembly loads, so the proxy is in place before
    /// any test boots the intro.
    /// </summary>
    [ModuleInitializer]
    internal static void Start()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint on the
        // next lines.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        // The test thread sleeps between frames while a lookup runs; the lookup's own work must not
        // wait for the thread pool to grow.
        ThreadPool.SetMinThreads(Math.Max(8, Environment.ProcessorCount), 8);
        // The background thread does not keep the process alive, and it serves one connection at a
        // time, in order.
        new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            // This skips the request line and headers up to the blank line; at end of stream
            // ReadLine returns null, which also ends the loop.
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            // Answer is read once, so the status and the body agree even if a test changes Answer
            // during the write.
            string body = Answer;
            // A null answer gives a 500 with Content-Length 0 and an empty body, since
            // concatenating null adds nothing.
            stream.Write(Encoding.UTF8.GetBytes("HTTP/1.1 " + (body == null ? "500 Internal Server Error" : "200 OK")
                + "\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body ?? "")
                + "\r\nConnection: close\r\n\r\n" + body));
        }
    }
}

public class ConsentTests : IDisposable
{
    static string Saved => PlayerPrefs.GetString(PrivacyConsentHandler.playerPrefKey);

    /// <summary>
    /// xUnit calls Dispose after each test, so a changed Answer never leaks into the next one.
    /// </summary>
    public void Dispose() => LocationService.Answer = LocationService.NotInEU;

    [Fact]
    public void J1_OutsideTheEUTheIntroLeadsToThePlayground()
    {
        LocationService.Answer = LocationService.NotInEU;
        // Game.Boot is called without Play.Boot, so no saved consent is set and the lookup
        // actually goes out.
        Game.Boot();

        Assert.Contains("TapToContinue: Tap to continue", Play.Run("wait 2", "screen"));
        Assert.Equal("NotNeeded", Saved);
        string menu = Play.Run("click TapToContinue", "wait 3", "screen");
        Assert.StartsWith("== playground", menu);
        Assert.Contains("[Panel] Main (current)", menu);
    }

    [Fact]
    public void J2_InTheEUThePopupAsksAndYesIsSaved()
    {
        LocationService.Answer = LocationService.InEU;
        Game.Boot();

        string popup = Play.Run("wait 2", "screen");
        Assert.Contains("TextQuestion", popup);
        Assert.DoesNotContain("TapToContinue", popup);
        Assert.Contains("TextRefusal", Play.Run("tap ConsentPopup.NoButtonPressed", "screen"));
        // Back returns to the question and the policy button logs an OpenURL, so Yes still saves
        // ConsentGivenYes.
        Play.Run("tap ConsentPopup.BackButtonPressed", "tap ConsentPopup.PrivacyPolicyURLButtonPressed", "tap ConsentPopup.YesButtonPressed", "wait 1");
        Assert.Contains("OpenURL http://privacy.example/privacy", Game.Log);
        Assert.Equal("ConsentGivenYes", Saved);
        Assert.Contains("TapToContinue: Tap to continue", Play.Run("screen"));
    }

    /// <summary>The states the lookup's answer (or a state saved by an earlier launch) and the
    /// popup's buttons lead to; "continue" is OnConsentGiven(true) reaching the intro.</summary>
    [Theory]
    [InlineData(null, LocationService.NotInEU, "", "NotNeeded", "continue")]
    [InlineData(null, null, "", "UnknownCountry", "continue")]
    [InlineData(null, LocationService.Refused, "", "UnknownCountry", "continue")]
    [InlineData(null, LocationService.InEU, "", "NotAsked", "TextQuestion")]
    [InlineData(null, LocationService.InEU, "YesButtonPressed", "ConsentGivenYes", "continue")]
    [InlineData(null, LocationService.InEU, "NoButtonPressed AgreeButtonPressed", "ConsentGivenNo", "")]
    [InlineData(null, LocationService.InEU, "NoButtonPressed BackButtonPressed", "NotAsked", "TextQuestion")]
    [InlineData(null, LocationService.InEU, "CloseButtonPressed", "NotAsked", "")]
    [InlineData("ConsentGivenNo", LocationService.InEU, "", "NotAsked", "TextQuestion")]
    [InlineData("ConsentGivenYes", LocationService.NotInEU, "", "ConsentGivenYes", "continue")]
    [InlineData("UnknownCountry", LocationService.NotInEU, "", "NotNeeded", "continue")]
    public void ConsentStates(string savedBefore, string answer, string buttons, string state, string shown)
    {
        // A null answer makes the server return 500, and the rows expect UnknownCountry for it,
        // just as for the Refused JSON.
        LocationService.Answer = answer;
        Game.Boot();
        // A later launch: the intro starts over the saved state.
        if (savedBefore != null)
            PlayerPrefs.SetString(PrivacyConsentHandler.playerPrefKey, savedBefore);
        Play.Run("wait 2");
        // RemoveEmptyEntries makes an empty buttons string tap nothing.
        foreach (string button in buttons.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            Play.Run("tap ConsentPopup." + button);

        string screen = Play.Run("wait 1", "screen");
        Assert.Equal(state, Saved);
        // A shown value of "" means neither the continue prompt nor the question may appear, so
        // both of these asserts expect false.
        Assert.Equal(shown == "continue", screen.Contains("TapToContinue: Tap to continue"));
        Assert.Equal(shown == "TextQuestion", screen.Contains("TextQuestion"));
    }
}
