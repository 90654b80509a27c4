/*
 * Loads the MainMenu scene and drives it with simulated keys and button clicks. Arrow keys move
 * the selected level card, and holding Return confirms a card or Exit only after a long hold. The
 * player-count toggles write FOUR_PLAYERS, and the version label reflects an HTTP check against a
 * URL the test can redirect.
 */
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainMenuTests : Game
{
    [Fact]
    public void ArrowKeysMoveTheSelectedCardAndHoldingConfirmLoadsItsConfig()
    {
        Load("MainMenu", 5);
        var cards = Named("Cards").transform; // the template, then one clone per level
        // One Left press from the starting selection lands on child 1, the first clone.
        Hold(KeyCode.LeftArrow, 1);
        Assert.Same(cards.GetChild(1).gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Hold(KeyCode.RightArrow, 1);
        Hold(KeyCode.DownArrow, 1);
        Hold(KeyCode.LeftArrow, 1);
        // Right, Down and then Left end on child 2.
        Assert.Same(cards.GetChild(2).gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        // Held 80 frames, Return confirms card 2, whose config is CargoRace; its Harbour and Cargo
        // scenes print as they load.
        Hold(KeyCode.Return, 80);
        Assert.Equal("CargoRace", GameConfig.selectedConfig);
        Assert.True(Printed("[scene] Harbour"));
        Assert.True(Printed("[scene] Cargo"));
    }

    [Fact]
    public void TogglesMirrorEachOtherAndStoreFourPlayers()
    {
        Load("MainMenu", 2);
        var menu = Find<MainMenu>();
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(menu.fourPlayerToggle.gameObject);
        // Turning the four-player toggle on switches the two-player one off and stores 1.
        // Switching back stores 0, and no card was confirmed, so the config stays Default.
        Hold(KeyCode.Return, 2);
        Assert.Equal(1, PlayerPrefs.GetInt("FOUR_PLAYERS"));
        Assert.False(menu.twoPlayerToggle.isOn);
        menu.twoPlayerToggle.isOn = true;
        Assert.Equal(0, PlayerPrefs.GetInt("FOUR_PLAYERS"));
        Assert.False(menu.fourPlayerToggle.isOn);
        Assert.Equal("Default", GameConfig.selectedConfig);
    }

    [Fact]
    public void HoldingConfirmOnExitQuitsAndTheWebsiteButtonOpensTheSite()
    {
        Load("MainMenu", 2);
        Named("Website").GetComponent<Button>().onClick.Invoke();
        // The Website button hands the page to the host, which prints it.
        Assert.True(Printed("[url] https://"));
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Named("Exit"));
        // Exit also needs Return held, here 70 frames; quitting loads no level scene.
        Hold(KeyCode.Return, 70);
        Assert.True(Host.quitRequested);
        Assert.False(Printed("[scene] Harbour"));
    }

    [Theory]
    [InlineData("1.0", "up-to-date")]
    [InlineData("2.0", "Nieuwe versie beschikbaar: 2.0")]
    public void VersionTextComparesTheOnlineVersion(string online, string shown)
    {
        using var server = new HttpListener();
        int port = 5182;
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // A one-shot listener answers the menu's single request with the online version text; 1.0
        // counts as up to date and 2.0 as newer.
        Task.Run(() =>
        {
            var ctx = server.GetContext();
            var body = System.Text.Encoding.UTF8.GetBytes(online);
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        });
        Scenes.versionUrl = $"http://127.0.0.1:{port}/version";
        try { Load("MainMenu", 3); }
        finally { Scenes.versionUrl = "http://127.0.0.1:5082/version"; }
        Assert.Contains(shown, Named("Version").GetComponent<Text>().text);
    }

    [Fact]
    public void VersionTextKeepsTheLocalVersionWhenTheCheckFails()
    {
        Load("MainMenu", 3);
        Assert.Equal("v(1.0)", Named("Version").GetComponent<Text>().text);
        // When the check fails, the label keeps the local version and the failure is logged.
        Assert.True(Printed("Failed to get latest version"));
    }
}
