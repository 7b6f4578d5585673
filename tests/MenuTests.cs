/*
 * Checks the main menu against the portal that the base class runs on a free port: sign-in success
 * and failure, saved sessions, logout, page links, exit, version checks, and cloud-backed coins,
 * volume and colour. It also checks single-player start. Most tests sign in, then change either a
 * file in the portal data folder or a value in the player cloud. They then call Game.Boot again
 * and wait, so the menu reloads and picks up the change. For failure cases PORTAL_URL points at a
 * freshly probed port whose listener was already stopped, so requests cannot connect.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : HostTest
{
    [Fact]
    public void SignInWithTheRightAccountOpensTheStartPanel()
    {
        SignIn();
        Assert.False(Find("auth"));
        Assert.Equal("player", Get<TextMeshProUGUI>("usernameText").text);
        // The avatar is expected to arrive as a texture 1 pixel wide.
        Assert.Equal(1, Get<RawImage>("avatar").texture.width);
        Assert.True(Find("music"));
        Assert.Equal("player", PlayerPrefs.GetString("username"));
        // Only a non-empty token is required, since its value comes from the portal.
        Assert.NotEqual("", PlayerPrefs.GetString("token"));
        // Signing in writes the quoted username into the portal's cloud.json.
        Assert.Contains("\"player\"", File.ReadAllText(Path.Combine(PortalData, "cloud.json")));
    }

    /// <summary>
    /// The wrong password gives the credentials message. With accounts.txt deleted, even the right
    /// password fails with the generic error. In both cases the form stays up.
    /// </summary>
    [Theory]
    [InlineData("wrong", true, "Invalid credentials.")]
    [InlineData("secret", false, "Error logging in!")]
    public void SignInFailuresShowTheirMessage(string password, bool accounts, string message)
    {
        if (!accounts) File.Delete(Path.Combine(PortalData, "accounts.txt"));
        Game.Boot();
        Run("type username player", $"type password {password}", "click loginButton", "wait 0.2");
        Assert.Equal(message, Get<TextMeshProUGUI>("result").text);
        Assert.True(Find("auth"));
    }

    [Fact]
    public void SignInWithThePortalDownKeepsTheFormAndLogsWhy()
    {
        System.Environment.SetEnvironmentVariable("PORTAL_URL", $"http://127.0.0.1:{FreePort()}");
        Game.Boot();
        Run("type username player", "type password secret", "click loginButton", "wait 0.2");
        // With no portal listening, the result text stays empty and the reason only shows in the
        // captured console output.
        Assert.Equal("", Get<TextMeshProUGUI>("result").text);
        Assert.True(Find("auth"));
        Assert.Contains("Cannot connect", Log.ToString());
    }

    [Fact]
    public void ASavedSessionResumesAtStartAndABadOneDoesNot()
    {
        // A second boot after signing in skips the form by using the stored token. Replacing the
        // token with a forged one sends the next boot back to the form.
        SignIn();
        Game.Boot();
        Run("wait 0.2");
        Assert.False(Find("auth"));
        Assert.True(Find("start"));
        PlayerPrefs.SetString("token", "forged");
        Game.Boot();
        Run("wait 0.2");
        Assert.True(Find("auth"));
        Assert.False(Find("start"));
    }

    [Fact]
    public void LogoutClearsTheTokenAndShowsTheForm()
    {
        SignIn();
        Run("click logoutButton", "wait 0.2");
        Assert.Equal("", PlayerPrefs.GetString("token"));
        Assert.True(Find("auth"));
        Assert.False(Find("start"));
    }

    [Fact]
    public void RegisterAndInstallPrintTheirPages()
    {
        Game.Boot();
        Run("click registerButton");
        // Opening an external page only prints an [open] line, so the test searches the captured
        // log for it.
        Assert.Contains("[open] https://game-portal.example/auth/register", Log.ToString());
        SignIn();
        Run("click installButton");
        Assert.Contains("[open] https://game-portal.example/games/scraprally", Log.ToString());
    }

    [Fact]
    public void ExitEndsTheHost()
    {
        SignIn();
        Run("click exitButton");
        Assert.True(Host.quit);
    }

    [Fact]
    public void AnOtherVersionShowsTheNewVersionPanel()
    {
        SignIn();
        Assert.True(Find("mainMenu"));
        // Changing ver.str away from the 1.0 the base class wrote makes the next boot show the
        // new-version panel instead of the main menu.
        File.WriteAllText(Path.Combine(PortalData, "ver.str"), "2.0");
        Game.Boot();
        Run("wait 0.2");
        Assert.False(Find("mainMenu"));
        Assert.True(Find("newVersion"));
    }

    [Fact]
    public void MenuShowsCloudCoins()
    {
        SignIn();
        CloudDatabaseHandler.PlayerCloud.SetInt("coins", 42);
        Game.Boot();
        Run("wait 0.2");
        Assert.Equal("Coins: 42", Get<TextMeshProUGUI>("coins").text);
    }

    [Fact]
    public void MusicVolumeFollowsTheCloudSettingAndDivider()
    {
        SignIn();
        // Volume starts at 1. With master 80, music 30 and divider 2, the master source gets
        // 80/100/2 = 0.4. As a non-master source it gets 30/100/2 = 0.15.
        Assert.Equal(1f, Get<AudioSource>("music").volume);
        CloudDatabaseHandler.PlayerCloud.SetInt("master_volume", 80);
        CloudDatabaseHandler.PlayerCloud.SetInt("music_volume", 30);
        var volume = Get<AudioSourceAtVolume>("music");
        volume.divider = 2;
        volume.reload();
        Assert.Equal(0.4f, volume.audioSource.volume, 3);
        volume.isMaster = false;
        volume.reload();
        Assert.Equal(0.15f, volume.audioSource.volume, 3);
    }

    [Fact]
    public void ColourGoesFromPickerToCloudToTheCar()
    {
        SignIn();
        Assert.Equal(Color.red, Get<FlexibleColorPicker>("picker").color);
        // The hex typed into the picker is uploaded as the colour string. After a reboot the
        // picker reads it back, and a new round paints the car material with it.
        Run("type hex #00FF00", "click upload");
        Assert.Equal("#00FF00", CloudDatabaseHandler.PlayerCloud.GetString("colour"));
        Game.Boot();
        Run("wait 0.2");
        Assert.Equal(new Color(0, 1, 0), Get<FlexibleColorPicker>("picker").color);
        Run("click singleStart", "wait 0.1");
        Assert.Equal(new Color(0, 1, 0), Game.CarMaterial.color);
    }

    [Fact]
    public void SinglePlayerStartStoresTheFlooredCountAndLoadsTheMap()
    {
        SignIn();
        // An opponent count of 3.7 is shown and stored floored to 3, and map index 1 loads
        // single_Canyon.
        Run("set opponents 3.7", "set singleMap 1");
        Assert.Equal("3", Get<TextMeshProUGUI>("opponentsLabel").text);
        Run("click singleStart");
        Assert.Equal("single_Canyon", Host.ActiveScene);
        Assert.Equal(3f, PlayerPrefs.GetFloat("single_max_opponents"));
    }

    [Fact]
    public void PlayerCloudReportsAnUnreachableService()
    {
        // After Host.Reset against an unreachable portal, a read returns an empty string and a
        // write returns error text that starts with the exception type, instead of throwing.
        System.Environment.SetEnvironmentVariable("PORTAL_URL", $"http://127.0.0.1:{FreePort()}");
        Host.Reset();
        Assert.Equal("", CloudDatabaseHandler.PlayerCloud.Get("coins"));
        Assert.StartsWith("WebException: ", CloudDatabaseHandler.PlayerCloud.Set("coins", "1", "int"));
    }
}
