/*
 * Tests the splash and main menu scenes, started through the host, timed with run and checked by
 * element paths and the scenes SceneManager reports.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : TestBase
{
    static float alpha(string path) => find(path).GetComponent<Image>().color.a;

    [Fact]
    public void SplashTitlesFadeInTurnThenTheMainMenuOpens()
    {
        host.start(Scenes.splashScreen);
        // Times are cumulative: at 1.5 s the editor title is fading in; at 7.5 s it is gone and
        // the team title is fading in; at 13.5 s the game title is scaled up but the menu is not
        // loaded; by 15.5 s the menu has replaced the splash.
        run(1.5f);
        Assert.InRange(alpha("SplashCanvas/EditorTitle"), 0.1f, 0.99f);
        Assert.Equal(0f, alpha("SplashCanvas/TeamTitle"));
        run(6f);
        Assert.Equal(0f, alpha("SplashCanvas/EditorTitle"));
        Assert.InRange(alpha("SplashCanvas/TeamTitle"), 0.1f, 0.99f);
        run(6f);
        Assert.True(find("SplashCanvas/GameTitle").transform.localScale.x > 1.1f);
        Assert.Null(SceneManager.GetSceneByName(Scenes.mainMenu));
        run(2f);
        Assert.NotNull(SceneManager.GetSceneByName(Scenes.mainMenu));
        Assert.Null(SceneManager.GetSceneByName(Scenes.splashScreen));
        Assert.Contains("Coastal Front", GM.sc.availableScenarios);
    }

    [Fact]
    public void AKeySkipsToTheMainMenuOnlyOnce()
    {
        host.start(Scenes.splashScreen);
        int loads = 0;
        // The handler is added after start, so only loads caused by the keys are counted: two keys
        // still load the menu once.
        SceneManager.sceneLoaded += (s, m) => loads++;
        host.execute("key");
        host.execute("key");
        run(20f);
        Assert.Equal(1, loads);
        Assert.NotNull(find("MainMenuCanvas"));
    }

    [Fact]
    public void MainMenuShowsTheVersionAndHidesTheWelcomeWithoutSteam()
    {
        host.start(Scenes.mainMenu);
        Assert.Equal(SharedData.gameVersion, find("MainMenuCanvas/Version").GetComponent<Text>().text);
        Assert.Null(find("MainMenuCanvas/Welcome"));
    }

    [Fact]
    public void WelcomeGreetsTheSteamPersona()
    {
        SteamAPI.startClient("Ann");
        try
        {
            host.start(Scenes.mainMenu);
            Assert.Equal("Welcome, Ann!", find("MainMenuCanvas/Welcome/Message").GetComponent<Text>().text);
        }
        finally
        {
            // Stopped in finally so the client does not stay running after a failed assertion.
            SteamAPI.stopClient();
        }
    }
}
