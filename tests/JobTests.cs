/*
 * Runs the game's scripts from scene 0 through the example's scene builders against one loopback
 * GameServer. It checks the scripts' fields, PlayerPrefs, the server's JSON file and the captured
 * console. Before each test the constructor resets the engine, the preferences, the server data
 * and the ad result, and Do advances 0.1 s frames after each command until nothing waits. The
 * tests share static engine state, environment variables, files and Console, so parallel runs are
 * turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LitJson;
using StandIn;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A test a job of JOBS.md with its rules, from scene 0 through the example's scenes and the server's stand-in.
public class JobTests
{
    /// <summary>
    /// One temporary folder and one server serve the whole class. The server reads players.json on
    /// each request, so deleting the file gives each test an empty roster.
    /// </summary>
    static readonly string dir = Directory.CreateTempSubdirectory().FullName, data = Path.Combine(dir, "players.json");
    static readonly string server = new GameServer(data).Url;
    readonly StringWriter console = new StringWriter();

    public JobTests()
    {
        // Set before DeleteAll so that the file cleared is the temporary one; PlayerPrefs reads
        // this variable on each access.
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(dir, "prefs.txt"));
        Environment.SetEnvironmentVariable("GAME_SERVER", server);
        File.Delete(data);
        PlayerPrefs.DeleteAll();
        // Reset destroys kept objects too, so no player object survives from an earlier test.
        Engine.Reset();
        Scenes.Register();
        Advertisement.result = ShowResult.Finished;
        // Captures the output so that tests can search it for messages.
        Console.SetOut(console);
    }

    static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            if (command == "launch") SceneManager.LoadScene(0);
            else if (command != "") Program.Command(command);
            // Frames continue until nothing is pending, up to 20000 of them, which is 2000 s of
            // game time. The 1 ms sleep lets the server's replies, which arrive on other threads,
            // complete between frames.
            for (int n = 0; Engine.Pending && n < 20000; n++, Thread.Sleep(1)) Engine.Frame(0.1f);
        }
    }

    /// <summary>
    /// Ends on scene 1 with a registered player named ann.
    /// </summary>
    static void NewPlayer() => Do("launch", "type ann", "surenick");
    static person Me => GameObject.FindGameObjectWithTag("model").GetComponent<person>();
    static T Script<T>() => Engine.Objects().Select(g => g.GetComponent<T>()).First(s => s != null);
    static start Menu => Script<start>();
    /// <summary>
    /// Row indices follow the order in which the example's prefabs add children; child 3 of an
    /// upgrade row, for example, is its cost.
    /// </summary>
    static string Text(GameObject root, int row, int child) => root.transform.GetChild(row).GetChild(child).GetComponent<UILabel>().text;

    // Sets the player's points on the server and adds players p0, p1... with the given points.
    static void Players(int point, params int[] others)
    {
        // Edits the file directly, and the server rereads it on the next request. Players(20, 0,
        // 50), for example, gives ann 20 points, p0 0 and p1 50.
        JsonData players = JsonMapper.ToObject(File.ReadAllText(data));
        players[Me.Uid]["point"] = point;
        for (int i = 0; i < others.Length; i++) players["p" + i] = JsonMapper.ToObject($"{{\"nick\":\"p{i}\",\"point\":{others[i]}}}");
        File.WriteAllText(data, players.ToJson());
    }

    [Fact]
    public void IntroFadesLogoThenTextsThenBackgroundThenShowsTheInput()
    {
        Do("launch");
        init intro = Script<init>();
        // No work is pending, so the intro has ended: the logo and the texts have faded to 0, and
        // the background is at 1.
        Assert.Equal(new[] { 0f, 0f, 0f, 1f }, new[] { intro.logo, intro.t1, intro.t2, intro.bg1 }.Select(g => g.GetComponent<TweenAlpha>().value));
        Assert.True(intro.nickinput.activeSelf);
        // Frames stop at the first one with nothing pending, so Engine.time is the intro's length
        // counted in 0.1 s steps.
        Assert.InRange(Engine.time, 12.5f, 12.8f);
    }

    [Fact]
    public void FirstLaunchSeedsTheCountersOnlyWhenCj0WasNeverSet()
    {
        Do("launch");
        Assert.All(Enumerable.Range(0, 9), i => Assert.True(PlayerPrefs.HasKey("cj" + i)));
        PlayerPrefs.SetInt("cj3", 1);
        // Reset clears the objects but not PlayerPrefs, so the second launch finds cj0 and leaves
        // cj3 at 1.
        Engine.Reset();
        Do("launch");
        Assert.Equal(1, PlayerPrefs.GetInt("cj3"));
    }

    [Fact]
    public void SkippingDuringTheLogoFadeShowsTheInputAndReopensNoText()
    {
        SceneManager.LoadScene(0);
        while (Engine.time < 2.5f) Engine.Frame(0.1f);
        Do("cancle");
        init intro = Script<init>();
        Assert.True(intro.nickinput.activeSelf);
        Assert.False(intro.t1.activeSelf || intro.t2.activeSelf || intro.bg1.activeSelf);
    }

    [Fact]
    public void ANicknameOf1To7CharactersRegistersAndLoadsTheMainSceneWhenTheServerAnswers()
    {
        // A name of eight characters and an empty name are both refused: the input stays visible
        // and no jlbj is saved.
        Do("launch", "type 12345678", "surenick", "type", "surenick");
        Assert.True(Script<init>().nickinput.activeSelf);
        Assert.False(PlayerPrefs.HasKey("jlbj"));
        // Without GAME_SERVER, WWW posts to the script's own address, and the test expects the
        // scene to stay 0.
        Environment.SetEnvironmentVariable("GAME_SERVER", null);
        Do("type ann", "surenick");
        Assert.Equal(0, Engine.scene);
        Environment.SetEnvironmentVariable("GAME_SERVER", server);
        Do("surenick");
        Assert.Equal((1, "ann", 0, "[1,1,1,1,1]"), (Engine.scene, Me.Nick, Me.Point, Me.Kjlist.ToJson()));
        Assert.Matches("^[a-z0-9]{15}$", PlayerPrefs.GetString("jlbj"));
    }

    [Fact]
    public void AReturningPlayerSkipsTheInputAndLogsIn()
    {
        NewPlayer();
        string uid = Me.Uid;
        // Reset keeps the prefs and the server file, so one frame builds scene 0 and runs Start
        // for a returning player.
        Engine.Reset();
        SceneManager.LoadScene(0);
        Engine.Frame(0.1f);
        init intro = Script<init>();
        Do("cancle");
        Assert.False(intro.nickinput.activeSelf);
        Assert.Equal((1, uid, "ann"), (Engine.scene, Me.Uid, Me.Nick));
    }

    [Fact]
    public void DeleteallClearsAllSavedData()
    {
        Do("launch", "deleteall");
        Assert.False(PlayerPrefs.HasKey("cj0"));
    }

    [Fact]
    public void TheMainSceneStartsAdsAndMusicAndShowsAnAdAfter4Rounds()
    {
        NewPlayer();
        Assert.Equal(Me.Gameid, Advertisement.gameId);
        Assert.True(Me.GetComponent<AudioSource>().isPlaying);
        // After four rounds, the first frame of scene 1 shows the mask. The frames run by Do("")
        // continue until the ad's answer, which the stub gives one frame later, clears the mask
        // and resets Pan to 0.
        Me.Pan = 4;
        SceneManager.LoadScene(1);
        Engine.Frame(0.1f);
        Assert.True(Menu.mask.activeSelf);
        Do("");
        Assert.Equal((false, 0), (Menu.mask.activeSelf, Me.Pan));
    }

    [Fact]
    public void CloudsDriftLeftAndWrapFromBelowMinus730To770()
    {
        NewPlayer();
        Transform cloud = Menu.cloudlist[0].transform;
        // One frame moves x by 0.0006 × 540 = 0.324, from -729.5 to -729.824, which is still above
        // -730. The next frame would give -730.148, so the cloud wraps to 770 instead.
        cloud.localPosition = new Vector3(-729.5f, 0f);
        Engine.Frame(0.1f);
        Assert.Equal(-729.5f - 0.0006f * 540f, cloud.localPosition.x, 2);
        Engine.Frame(0.1f);
        Assert.Equal(770f, cloud.localPosition.x);
    }

    [Fact]
    public void AchievementsShowNineEntriesWithTheReachedOnesMarked()
    {
        NewPlayer();
        PlayerPrefs.SetInt("cj2", 1);
        // Opening the window twice must still show nine entries, not eighteen.
        Do("opencj", "opencj");
        Transform root = Menu.cjroot.transform;
        // Row 8 sits at y -800 because UITable.Reposition spaces rows 100 units apart.
        Assert.Equal((9, "c2-1", -800f), (root.childCount, root.GetChild(2).GetChild(0).GetComponent<UISprite>().spriteName, root.GetChild(8).localPosition.y));
        Assert.Equal(("达成☆", ""), (Text(Menu.cjroot, 2, 1), Text(Menu.cjroot, 1, 1)));
    }

    [Fact]
    public void OnlyThe99thHeartReachesAchievement3Once()
    {
        NewPlayer();
        PlayerPrefs.SetInt("heart", 97);
        // With hearts at 97, the first createme brings them to 98 and shows nothing. The next
        // reaches 99 and shows achievement 3. After that window is hidden, reaching 100 doesn't
        // show it again, and three hearts hang under meroot.
        Do("openme", "createme");
        Assert.False(Menu.cjw2.activeSelf);
        Do("createme");
        Assert.Equal((true, "cj3"), (Menu.cjw2.activeSelf, Menu.cj2.GetComponent<UISprite>().spriteName));
        Menu.cjw2.SetActive(false);
        Do("createme");
        Assert.Equal((false, 100, 3), (Menu.cjw2.activeSelf, PlayerPrefs.GetInt("heart"), Menu.meroot.transform.childCount));
    }

    [Fact]
    public void UpgradesShowTextCostLevelAndPointsAndOfferOneForAnAdAfter1800Seconds()
    {
        NewPlayer();
        // Level 20 is Modle's top level, shown as 最高级.
        Me.Kjlist[0] = 20;
        // "click 0" matches no object, which gives the message checked below.
        Do("openkj", "click 0");
        int offered = PlayerPrefs.GetInt("kj");
        Assert.Equal(("观看广告", "最高级", "0"), (Text(Menu.kjroot, offered, 3), Text(Menu.kjroot, 0, 4), Menu.point.text));
        // Row 2 at level 1, from Modle: num is 3 × 1 = 3 and cost is 300 × 3 × 1 = 900, unless
        // that row is the one offered for an ad.
        Assert.Equal(("生命+3", offered == 2 ? "观看广告" : "900", "1级"), (Text(Menu.kjroot, 2, 2), Text(Menu.kjroot, 2, 3), Text(Menu.kjroot, 2, 4)));
        Assert.Contains("Nothing to click: 0", console.ToString());
        PlayerPrefs.SetInt("kj", 1);
        // Exactly 1800 s since login still shows the price, 600 = 300 × 2 × 1; at 1801 s the row
        // shows the ad offer.
        PlayerPrefs.SetInt("login", Me.Login - 1800);
        Do("openkj");
        Assert.Equal("600", Text(Menu.kjroot, 1, 3));
        PlayerPrefs.SetInt("login", Me.Login - 1801);
        Do("openkj");
        Assert.Equal("观看广告", Text(Menu.kjroot, 1, 3));
    }

    [Fact]
    public void BuyingAnUpgradeTakesItsCostAndRaisesItsLevelOnlyWithEnoughPoints()
    {
        NewPlayer();
        // Gives the player 500 points on the server, then relaunches so that the login reply
        // carries them.
        Players(500);
        Engine.Reset();
        Do("launch", "cancle");
        PlayerPrefs.SetInt("login", Me.Login);
        Do("openkj");
        // Row 1 costs 600, more than the 500 points, so no request is sent and nothing waits
        // afterwards.
        Program.Command("click 1");
        Assert.False(Engine.Pending);
        // Row 0 costs 300, which leaves 500 − 300 = 200 points and raises it to level 2.
        Do("click 0");
        Assert.Equal((200, 2, "200", "2级"), (Me.Point, (int)Me.Kjlist[0], Menu.point.text, Text(Menu.kjroot, 0, 4)));
    }

    [Fact]
    public void AFinishedAdRaisesTheOfferedUpgradeAndDrawsTheNextAmongCheapOnesASkippedOneNothing()
    {
        NewPlayer();
        PlayerPrefs.SetInt("kj", 3);
        Advertisement.result = ShowResult.Skipped;
        // A skipped ad hides the mask and leaves the level and the offer unchanged.
        Do("openkj", "click 3");
        Assert.Equal((false, 1, 3), (Menu.mask.activeSelf, (int)Me.Kjlist[3], PlayerPrefs.GetInt("kj")));
        Advertisement.result = ShowResult.Finished;
        Do("click 3");
        // A finished ad raises upgrade 3 to level 2, sets the offer to -1 and stores the login
        // time. Its price becomes 300 × 4 × 2 = 2400.
        Assert.Equal((2, -1, Me.Login, "2400"), ((int)Me.Kjlist[3], PlayerPrefs.GetInt("kj"), PlayerPrefs.GetInt("login"), Text(Menu.kjroot, 3, 3)));
        // With four upgrades at level 10 and upgrade 4 at level 1, the test expects the next offer
        // on row 4.
        Me.Kjlist = JsonMapper.ToObject("[10,10,10,10,1]");
        PlayerPrefs.SetInt("login", Me.Login - 1801);
        Do("openkj");
        Assert.Equal("观看广告", Text(Menu.kjroot, 4, 3));
    }

    [Fact]
    public void TheLeaderboardIsSortedByMoneyAndFindsThePlayerOrShowsOutside100()
    {
        NewPlayer();
        Players(20, 0, 50);
        Do("openphb");
        // The rows are sorted by points, highest first.
        Assert.Equal(new[] { "1 50 p1", "2 20 ann", "3 0 p0" }, Enumerable.Range(0, 3).Select(i => $"{Text(Menu.phbroot, i, 0)} {Text(Menu.phbroot, i, 1)} {Text(Menu.phbroot, i, 2)}"));
        Assert.Equal(("2", "20"), (Menu.num.text, Menu.mark.text));
        // This makes 101 players in all. Only 100 rows appear, and ann, with 5 points, falls
        // outside them.
        Players(5, Enumerable.Repeat(10, 100).ToArray());
        Do("openphb");
        Assert.Equal((100, "100名外", "5"), (Menu.phbroot.transform.childCount, Menu.num.text, Menu.mark.text));
    }

    [Fact]
    public void SocialOpensTheServersAddress()
    {
        NewPlayer();
        Do("social");
        Assert.Contains("OpenURL: " + Me.Adurl, console.ToString());
    }

    [Fact]
    public void CloseClosesTheWindowOfTheClickedButton()
    {
        NewPlayer();
        Do("openkj", "openme", "click closekjw");
        Assert.Equal((false, true), (Menu.kjw.activeSelf, Menu.mew.activeSelf));
    }

    [Fact]
    public void PlayLoadsScene2()
    {
        NewPlayer();
        // Scene 2 has no builder, so only the scene number changes.
        Do("startgame");
        Assert.Equal(2, Engine.scene);
    }

    [Fact]
    public void TimestampCountsMillisecondsSince2010AndMd5IsUpperHex()
    {
        // The timestamp must lie within one second after the count computed here.
        long since2010 = (long)(DateTime.UtcNow - new DateTime(2010, 1, 1)).TotalMilliseconds;
        Assert.InRange(new init().GetTimestamp() - since2010, 0, 1000);
        // The MD5 of "abc", written as upper-case hex.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", new start().MD5Encrypt32("abc"));
    }
}
