using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Online play, Steam and achievements. Each copy of the program runs in its own load context (its own statics and its
// own profile folder), as a program of its own would: started as example/ starts it, driven frame by frame and by
// keys through its menus; the game's web server runs on loopback. The copies are reached by reflection.
[CollectionDefinition("Network", DisableParallelization = true)]
public class NetworkCollection { }

/// <summary>
/// Copies share the process, its environment variables and the web server's ports, so these tests
/// must run one at a time.
/// </summary>
[Collection("Network")]
public class NetworkTests : IDisposable
{
    /// <summary>
    /// Every copy made is kept here, so that Dispose quits it and deletes its profile even when the
    /// test fails.
    /// </summary>
    readonly List<CCopy> m_Copies = new List<CCopy>();

    public void Dispose()
    {
        foreach (CCopy Copy in m_Copies)
            Copy.Quit();
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void TwoCopiesMeetThroughTheWebServerPlayAMatchToItsEndChatAndMoveTheirElo()
    {
        // The server comes first: TEM2_SERVER must be set before the copies start.
        using (var Server = new CServer())
        {
            CCopy Host = StartCopy("Hugo Host"), Client = StartCopy("Carl Client");

            Meet(Host, Client);
            Assert.Equal(Client.Get("CNetworkSys.m_MyId"), Host.Get("CNetworkSys.m_OpponentId"));
            // The client reads the host's ELO from the host's profile.
            Assert.Equal(1200, Client.Get("CNetworkSys.m_OpponentElo"));
            Assert.Equal("Carl Client", Host.Get("CGameTe.m_Court.m_Player[1].m_InfoBnk.Name"));
            Assert.Equal("Hugo Host", Client.Get("CGameTe.m_Court.m_Player[0].m_InfoBnk.Name"));
            // On the host the remote player is player 1; on the client the remote player is player
            // 0.
            Assert.Equal(true, Host.Get("CGameTe.m_Court.m_Player[1].m_Distant"));
            Assert.Equal(false, Client.Get("CGameTe.m_Court.m_Player[1].m_Distant"));
            Assert.Contains("Opponent: Carl Client", Host.Screen());
            Client.Call("CNetworkSys.GetServerList");       // the host's game is listed with its opponent: nobody else can join it
            Assert.Equal(true, Client.Get("CNetworkSys.m_pServerList[0].Taken"));

            // The host starts the match (one set of 4 games, the computer playing each copy's player): both copies
            // play it, and chat during it: the line shown on both sides under the speaker's name, kept in the
            // server's chat log
            Host.Choose("Start the match");
            // A single & so that both copies step on every pass, even when the first one's Step
            // gives false.
            WaitFor(() => Host.Step() & Client.Step() && Client.Get("CNetworkSys.m_Status").ToString() == "e_InProgress");
            Client.Call("CNetworkSys.AddChatLine", "Good luck", 1, true, true);
            WaitFor(() => Host.Step() & Client.Step() && ((List<string>)Host.Get("CNetworkSys.m_pChatLine")).Last().EndsWith(": Good luck"));
            string Line = ((List<string>)Host.Get("CNetworkSys.m_pChatLine")).Last();
            Assert.Contains(Line, (List<string>)Client.Get("CNetworkSys.m_pChatLine"));
            // The chat line must reach the server's log too, once.
            WaitFor(() => Server.Web.ChatLog.Count == 1);
            Assert.Equal("Carl Client: " + Line, Server.Web.ChatLog[0]);

            // To its end: the same score on both sides
            WaitFor(() => Frames(100, Host, Client) && Host.Screen().Contains("Match over") && Client.Screen().Contains("Match over"), 600000);
            string Score = Host.Screen().Split('\n').First(l => l.StartsWith("Match over: Hugo Host - Carl Client"));
            Assert.Contains(Score, Client.Screen().Split('\n'));
            int[] Games = (int[])Host.Get("CGameTe.m_Court.m_Score[0]");
            Assert.Equal(Games, (int[])Client.Get("CGameTe.m_Court.m_Score[0]"));
            // At least one side reached the 4 games that the profile's GamesPerSet gives a set.
            Assert.True(Games.Max() >= 4);
            Assert.Contains(Games[0] + "/" + Games[1], Score);

            // The same statistics on both sides, where the points won add up to the points played: a stroke is no
            // point, and no point was played again to bring the copies back together
            Host.Choose("Match statistics");
            Client.Choose("Match statistics");
            string Stats = Host.Screen().Substring(Host.Screen().IndexOf("Match statistics:"));
            Assert.Equal(Stats, Client.Screen().Substring(Client.Screen().IndexOf("Match statistics:")));
            string Won = Stats.Split('\n').First(l => l.Contains("Total points won: ")).Split(':')[1];
            // "Total points won: a-b": a + b must equal the number of points the court played.
            Assert.Equal(Host.Get("CGameTe.m_Court.m_PointNum"), Won.Split('-').Sum(int.Parse));
            Host.Keys("Escape");
            Client.Keys("Escape");

            // Continue: each copy's ELO moves, the winner's up by what the loser's goes down (a match the trial's 10'35
            // stopped, no set won, counts its games); kept in the profile
            Host.Choose("Continue");
            Client.Choose("Continue");
            int HostElo = (int)Host.Call("CToo.m_Ini.GetInt", "OnlineRanking", "Elo", 0), ClientElo = (int)Client.Call("CToo.m_Ini.GetInt", "OnlineRanking", "Elo", 0);
            int[] Sets = (int[])Host.Get("CGameTe.m_Court.m_Set");
            // Both started at 1200, so a match that moves them by equal amounts keeps the sum at
            // 2400.
            Assert.Equal(2400, HostElo + ClientElo);
            // With no set won by either, the games decide, so only a difference in sets has to
            // agree with the sign.
            Assert.True(Sets[0] == Sets[1] || Math.Sign(HostElo - 1200) == Math.Sign(Sets[0] - Sets[1]));
            // The ELO is written to the profile's own folder, which CGameSys.m_DataFolder gives.
            Assert.Contains("Elo=" + ClientElo, File.ReadAllText(Client.Get("CGameSys.m_DataFolder") + "Profiles/Mana.dat"));
            Assert.Contains("Hosting on port", Host.Screen());
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void APauseStartedOnOneCopyIsEndedFromTheOther()
    {
        using (var Server = new CServer())
        {
            CCopy Host = StartCopy("Hugo Host"), Client = StartCopy("Carl Client");
            Meet(Host, Client);
            Host.Choose("Start the match");
            WaitFor(() => Host.Step() & Client.Step() && Host.Screen().Contains("Coaching") && Client.Screen().Contains("Coaching"));
            Host.Keys("UpArrow", "Return");                 // Coaching: "Back to the match"
            Client.Keys("UpArrow", "Return");

            // The host's P stops both courts; the client's P starts them again. Then the other way round.
            foreach (CCopy[] Pair in new[] { new[] { Host, Client }, new[] { Client, Host } })
            {
                PauseBetweenPoints(Pair[0], Pair[1]);
                // Waits until the pause has reached the other copy.
                WaitFor(() => Host.Step() & Client.Step() && (bool)Pair[1].Get("CGameSys.m_Pause"));
                // Frames the network has applied, which must not move while both are paused.
                int HostFrame = (int)Host.Get("CNetwork.m_FrameApplied"), ClientFrame = (int)Client.Get("CNetwork.m_FrameApplied");
                Frames(100, Host, Client);
                Assert.Equal(HostFrame, Host.Get("CNetwork.m_FrameApplied"));
                Assert.Equal(ClientFrame, Client.Get("CNetwork.m_FrameApplied"));
                Pair[1].Keys("P");
                // Both are running again and have each applied more than 10 frames since the
                // pause.
                WaitFor(() => Host.Step() & Client.Step() && !(bool)Host.Get("CGameSys.m_Pause") && !(bool)Client.Get("CGameSys.m_Pause")
                    && (int)Host.Get("CNetwork.m_FrameApplied") > HostFrame + 10 && (int)Client.Get("CNetwork.m_FrameApplied") > ClientFrame + 10);
            }

            // Then the host, ahead since it ended the last pause, gives up from its pause menu, its keys typed in one go
            // (Escape between points, DownArrow to "Give up", Return): the client reads the pause, the give-up and the
            // menu's end at once; it wins, and both show the match's end, whatever input either awaited
            PauseBetweenPoints(Host, Client, "Escape");
            Host.Choose("Give up");
            WaitFor(() => Frames(10, Host, Client) && Host.Screen().Contains("Match over") && Client.Screen().Contains("Match over"), 60000);
            // The host gave up: the client wins the only set.
            Assert.All(new[] { Host, Client }, Copy => Assert.Contains("sets won 0-1", Copy.Screen()));

            // The client's player quits: the host waits for another opponent, listed as a fresh host, under its own
            // name with no score (not under the match's title and score)
            Client.Quit();
            // Only the host steps: the client has quit.
            WaitFor(() => Host.Step() && (bool)Host.Call("CNetworkSys.GetServerList") && Host.Get("CNetworkSys.m_pServerList[0].Taken").Equals(false));
            Assert.Equal("Hugo Host", Host.Get("CNetworkSys.m_pServerList[0].Name"));
            // A fresh listing has no score.
            Assert.Equal("", Host.Get("CNetworkSys.m_pServerList[0].Score"));
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void TheTrialsTimeLimitEndsAMatchBetweenTwoTrialCopiesAlikeOnBoth()
    {
        using (var Server = new CServer())
        {
            CCopy Host = StartCopy("Hugo Host"), Client = StartCopy("Carl Client");
            // 12 games a set, so the trial's time runs out before the set can end.
            Host.Call("CToo.m_Ini.SetValue", "NwGame", "GamesPerSet", "12");      // a set longer than the trial's 10'35
            Meet(Host, Client);

            // Both trial copies: the trial's time runs out on both at the same frame; both show the same end, no set won
            // (the set the limit gave the other is given back), and come back to their online menus
            Host.Choose("Start the match");
            WaitFor(() => Frames(100, Host, Client) && Host.Screen().Contains("Match over") && Client.Screen().Contains("Match over"), 600000);
            string End = Host.Screen().Split('\n').First(l => l.StartsWith("Match over: Hugo Host - Carl Client"));
            // The same line on both copies: the trial's time and no set won.
            Assert.Contains("(0:10'35), sets won 0-0", End);
            Assert.Contains(End, Client.Screen().Split('\n'));
            Host.Choose("Continue");
            Client.Choose("Continue");
            Assert.Contains("Hosting on port", Host.Screen());
            Assert.Contains("Join a game", Client.Screen());
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void ACopyThatQuitsIsNoticedAndOneThatDiesDuringTheMatchLosesIt()
    {
        using (var Server = new CServer())
        {
            CCopy Host = StartCopy("Hugo Host"), Client = StartCopy("Carl Client");
            Meet(Host, Client);

            // Before the match: the client's player quits the program; the host waits for another opponent, listed again
            Client.Quit();
            WaitFor(() => Host.Step() && Host.Get("CNetworkSys.m_Status").ToString() == "e_WaitingOpponent");
            // The quit peer is removed from the host's peers.
            Assert.Equal(0, Host.Get("CNetworkRoot.m_NbPeer"));
            Assert.DoesNotContain("Carl Client", Host.Screen());
            WaitFor(() => (bool)Host.Call("CNetworkSys.GetServerList") && Host.Get("CNetworkSys.m_pServerList[0].Taken").Equals(false));

            // In the match: another client joins, the host starts it; the client's player quits the program; the host wins
            Client = StartCopy("Carl Client");
            // A new copy joins the same host, which is still hosting.
            Join(Host, Client);
            Host.Choose("Start the match");
            WaitFor(() => Host.Step() & Client.Step() && Client.Get("CNetworkSys.m_Status").ToString() == "e_InProgress");
            Client.Quit();
            WaitFor(() => Host.Step() && Host.Screen().Contains("Match over"));
            Assert.Equal("e_Error", Host.Get("CNetworkSys.m_Status").ToString());
            Assert.Equal(-3f, Host.Get("CGameTe.m_NwTrialTime"));   // the other peer quit
            Assert.Equal(0, Host.Get("CNetworkRoot.m_NbPeer"));

            // After the match: the host's Continue hosts again, under its own name, where "Start the match" waits for an
            // opponent; a new client joins, and his chat line shows under his own name
            Host.Choose("Continue");
            // Return on the item where the cursor rests after Continue, which is "Start the
            // match".
            Host.Keys("Return");                            // on "Start the match", where the cursor rests
            Assert.Equal("e_WaitingOpponent", Host.Get("CNetworkSys.m_Status").ToString());
            Client = StartCopy("Nina Newcomer");
            Join(Host, Client, "Nina Newcomer");
            Client.Call("CNetworkSys.AddChatLine", "Hello", 1, true, true);
            // Shown with the first name's initial and the last name: "Nina Newcomer" becomes
            // "N.Newcomer".
            WaitFor(() => Host.Step() & Client.Step() && ((List<string>)Host.Get("CNetworkSys.m_pChatLine")).LastOrDefault() == "N.Newcomer: Hello");
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void AchievementsAndStatsCountedByTheGameReachSteam()
    {
        CCopy Game = NewCopy(null);
        // Set before Start, so the start reads it.
        Game.Set("SteamManager.Initialized", true);        // this test's own call: a copy that Steam owns
        Game.Start();
        Assert.Equal(2, SteamStat(Game, "StatsVersion"));   // the stats are marked with the game's version at the start

        string[] AchievementID = (string[])Game.Get("CGame.m_AchievementID"), StatID = (string[])Game.Get("CGame.m_StatID");
        int Top10 = Array.IndexOf(AchievementID, "Rank10");
        // The achievement enum's value is its index in the game's array of names.
        Game.Call("CAchievements.UnlockAchievement", Game.Enum("EAchievement", Top10));
        Assert.True(SteamAchieved(Game, "Rank10"));
        Game.Call("CAchievements.ClearAchievement", Game.Enum("EAchievement", Top10));
        Assert.False(SteamAchieved(Game, "Rank10"));

        object Aces = Game.Enum("EAchievementStat", Array.IndexOf(StatID, "NbAce"));
        // Nine aces: NbAce_1 is reached and NbAce_10 not yet.
        for (int i = 0; i < 9; i++)
            Game.Call("CAchievements.IncreaseStat", Aces, 1, false);
        Assert.Equal(9, SteamStat(Game, "NbAce"));
        Assert.Equal(9, Game.Call("CAchievements.GetStatInt", Aces));
        Assert.True(SteamAchieved(Game, "NbAce_1"));
        Assert.False(SteamAchieved(Game, "NbAce_10"));
        // The tenth ace reaches NbAce_10's count.
        Game.Call("CAchievements.IncreaseStat", Aces, 1, true);
        Assert.True(SteamAchieved(Game, "NbAce_10"));             // the stat reached the achievement's count
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void ACopyThatSteamDoesNotOwnStaysInTrial()
    {
        CCopy Game = NewCopy(null);
        // Set before Start, so the start checks the Steam ownership.
        Game.Set("CGameSys.m_Steam", true);                 // a Steam build; SteamManager answers "not owned"
        Game.Start();

        Assert.Equal(false, Game.Get("SteamManager.Initialized"));
        Assert.Equal(true, Game.Get("CGameSys.m_ForcedTrial"));
        Assert.Equal(true, Game.Get("CGameSys.m_Trial"));
        Assert.Contains("SteamCP", (List<string>)Game.Get("UnityEngine.Analytics.Analytics.Events"));
    }

    // =============================================================================================
    // A copy of the program with a profile of its own; with a player name, the profile's settings give the online
    // player (NwGame_p1, a human), an ELO and any free port to host on
    CCopy NewCopy(string PlayerName)
    {
        // A profile folder of its own, so that each copy saves apart from the others; Quit deletes
        // it.
        string Folder = Path.Combine(Path.GetTempPath(), "tem2-net-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Folder, "Profiles"));
        if (PlayerName != null)
            File.WriteAllText(Path.Combine(Folder, "Profiles", "Default.ini"),
                "[NwGame_p1]\nName=" + PlayerName + "\nSoul=2\n\n[NwGame]\nGamesPerSet=4\n\n[OnlineRanking]\nElo=1200\n\n[NW_Intern]\nPort=0\n");   // any free port
        var Copy = new CCopy(Folder);
        // Kept before Start, so that a copy whose start fails is still quit.
        m_Copies.Add(Copy);
        return Copy;
    }

    // A copy of the program started to its main menu
    CCopy StartCopy(string PlayerName)
    {
        CCopy Copy = NewCopy(PlayerName);
        Copy.Start();
        return Copy;
    }

    // Through the menus: the host hosts a game; the client finds it listed and joins it; both say hello and send
    // their players
    static void Meet(CCopy Host, CCopy Client)
    {
        Host.Choose("Online play");
        Host.Choose("Host a game");
        // The host must be waiting before the client looks for it.
        Assert.Equal("e_WaitingOpponent", Host.Get("CNetworkSys.m_Status").ToString());
        Join(Host, Client);
    }

    static void Join(CCopy Host, CCopy Client, string Name = "Carl Client")
    {
        Client.Choose("Online play");
        Client.Choose("Join a game");
        // The game is listed under the host's name and its ELO from its profile.
        Assert.Contains("Game: Hugo Host (1200)", Client.Screen());
        Client.Choose("Game: Hugo Host");
        Assert.Equal("e_Connecting", Client.Get("CNetworkSys.m_Status").ToString());
        // Both step on every pass (single &) until each shows the other and the host is
        // connecting.
        WaitFor(() => Host.Step() & Client.Step()
            && (int)Host.Get("CNetworkSys.m_OpponentId") != 0 && (bool)Client.Get("CGameTe.m_Court.m_Player[0].m_Distant")
            && Host.Get("CNetworkSys.m_Status").ToString() == "e_Connecting" && Host.Screen().Contains("Opponent: " + Name));
    }

    // The player of Copy types P between two points, 1.5 s after a menu at least (the game refuses it during a rally
    // or a serve, or just after a menu: an Escape then waits to open the menu later), until it pauses his copy; or
    // Escape, until it opens his pause menu
    static void PauseBetweenPoints(CCopy Copy, CCopy Other, string Key = "P")
    {
        WaitFor(() =>
        {
            if (Copy.Step() & Other.Step() && Copy.Get("CGameTe.m_Court.m_GameState").ToString() == "e_GS_WaitRestart"
                && (double)Copy.Get("CToo.m_SystemTime") - (double)Copy.Get("CGameTe.m_LastExitMenuTime") >= 1.5)
                Copy.Keys(Key);
            // Stops on the pause or on the pause menu's "Resume", whichever key was typed.
            return (bool)Copy.Get("CGameSys.m_Pause") || Copy.Screen().Contains("> Resume");
        }, 60000);
    }

    // N frames of each copy, the copies running side by side as two programs do
    static bool Frames(int N, params CCopy[] Copies)
    {
        // Each copy has statics of its own, so they can step on threads side by side. Always gives
        // true, so it can sit in a && chain.
        Parallel.ForEach(Copies, Copy => { for (int i = 0; i < N; i++) Copy.Step(); });
        return true;
    }

    static bool SteamAchieved(CCopy Game, string Name)
    {
        // The out value comes back into Args: Call copies the parameters back after the call.
        object[] Args = { Name, false };
        Game.Call("Steamworks.SteamUserStats.GetAchievement", Args);
        return (bool)Args[1];
    }

    static int SteamStat(CCopy Game, string Name)
    {
        object[] Args = { Name, 0 };
        Game.Call("Steamworks.SteamUserStats.GetStat", Args);
        return (int)Args[1];
    }

    /// <summary>
    /// The condition is read first, so one already true returns at once; otherwise it is polled
    /// every millisecond for at most Ms (10 s by default).
    /// </summary>
    static void WaitFor(Func<bool> Condition, int Ms = 10000)
    {
        var Clock = System.Diagnostics.Stopwatch.StartNew();
        while (!Condition())
        {
            Assert.True(Clock.ElapsedMilliseconds < Ms, "timed out");
            Thread.Sleep(1);
        }
    }

    // The game's web server on loopback, where the copies' web addresses lead (TEM2_SERVER)
    sealed class CServer : IDisposable
    {
        internal readonly WebServer Web = new WebServer();

        /// <summary>
        /// Web.Start(0) takes any free port and gives it back; the copies find the server through
        /// TEM2_SERVER.
        /// </summary>
        internal CServer() { Environment.SetEnvironmentVariable("TEM2_SERVER", "127.0.0.1:" + Web.Start(0)); }

        public void Dispose()
        {
            Web.Stop();
            // Cleared so that no later copy is led to a stopped server.
            Environment.SetEnvironmentVariable("TEM2_SERVER", null);
        }
    }

    // A copy of the program (the game's code, its stand-ins and example/) in a load context of its own
    sealed class CCopy : AssemblyLoadContext
    {
        const BindingFlags es_All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        /// <summary>
        /// Only these three assemblies are loaded again for each copy; all the others, xUnit among
        /// them, are shared with the tests.
        /// </summary>
        static readonly string[] es_Assemblies = { "Assembly-CSharp", "Stubs", "Example" };
        readonly Assembly m_Game, m_Stubs, m_Example;
        readonly Dictionary<string, Assembly> m_Loaded = new Dictionary<string, Assembly>();
        readonly string m_Profile;
        bool m_Started;

        /// <summary>
        /// A collectible context, so a quit copy's code can be unloaded.
        /// </summary>
        internal CCopy(string Profile) : base(true)
        {
            m_Profile = Profile;
            // LoadFromAssemblyName goes through Load below, which loads the file into this
            // context.
            m_Game = LoadFromAssemblyName(new AssemblyName("Assembly-CSharp"));
            m_Stubs = LoadFromAssemblyName(new AssemblyName("Stubs"));
            m_Example = LoadFromAssemblyName(new AssemblyName("Example"));
        }

        protected override Assembly Load(AssemblyName Name)
        {
            // Null leaves the assembly to the default context, which shares it.
            if (Array.IndexOf(es_Assemblies, Name.Name) < 0)
                return null;
            Assembly Loaded;
            // Loaded once per copy, so every request gets the same assembly and the same statics.
            if (!m_Loaded.TryGetValue(Name.Name, out Loaded))
                m_Loaded[Name.Name] = Loaded = LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, Name.Name + ".dll"));
            return Loaded;
        }

        // The program's start (example/): the main scene, then frames until the main menu shows
        internal void Start()
        {
            string ProfileBak = Environment.GetEnvironmentVariable("TEM2_PROFILE");
            // The variable is process-wide: it points to this copy's profile only while the copy
            // starts, and is put back after.
            Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Profile);
            try
            {
                Call("Program.BuildMainScene");
                m_Started = true;
                // At least 60 frames and then until the main menu shows; 3000 at most.
                for (int i = 0; i < 60 || !Screen().Contains("Online play"); i++)
                {
                    Assert.True(i < 3000, "no main menu");
                    CloseMessage();
                    Step();
                }
            }
            finally { Environment.SetEnvironmentVariable("TEM2_PROFILE", ProfileBak); }
            Assert.Contains("Online play", Screen());
        }

        internal bool Step() { return (bool)Call("UnityEngine.PlayerLoopStandIn.Step"); }

        // The texts on the screen, one a line
        internal string Screen() { return string.Join("\n", (IEnumerable<string>)Get("UnityEngine.PlayerLoopStandIn.shownTexts")); }

        // Keys typed, a line a frame, and the frames they take
        internal void Keys(params string[] Lines)
        {
            foreach (string Line in Lines)
            {
                Call("UnityEngine.PlayerLoopStandIn.QueueInput", Line);
                // Three frames for each line, as MenusTests.Press gives a key.
                for (int i = 0; i < 3; i++)
                    Step();
            }
        }

        // A message shown over the menus (the World Tour begun at the start may tell of an injury): read and closed
        internal void CloseMessage()
        {
            if (Screen().Contains("> OK"))
                Keys("Return");
        }

        // The player moves down the menu to the item whose text starts with Text and chooses it
        internal void Choose(string Text)
        {
            CloseMessage();
            // At most 20 DownArrows, then the assert fails if the item never came.
            for (int i = 0; i < 20 && !Screen().Contains("> " + Text); i++)
                Keys("DownArrow");
            Assert.Contains("> " + Text, Screen());
            Keys("Return");
        }

        // The player closes the program's window: it quits as the game quits, and its profile goes
        internal void Quit()
        {
            if (m_Started)
            {
                Call("UnityEngine.PlayerLoopStandIn.QueueInput", "quit");
                // At most 10 frames, or until Step gives false.
                for (int i = 0; i < 10 && Step(); i++) { }
                m_Started = false;
            }
            if (Directory.Exists(m_Profile))
                Directory.Delete(m_Profile, true);
        }

        /// <summary>
        /// The game's types first, then the Stubs assembly's, then Example's.
        /// </summary>
        Type GetType(string Name) { return m_Game.GetType(Name) ?? m_Stubs.GetType(Name) ?? m_Example.GetType(Name); }

        internal object Enum(string Type, object Value)
        {
            Type t = GetType(Type);
            // A string is parsed as a member's name; any other value is taken as the enum's
            // number.
            return Value is string ? System.Enum.Parse(t, (string)Value) : System.Enum.ToObject(t, Value);
        }

        // "Type.Member.Member[Index]...": the longest dotted prefix that names a type, then its static members
        void Split(string Path, out Type Type, out string[] Members)
        {
            string[] Part = Path.Split('.');
            // Longest prefix first: in "UnityEngine.PlayerLoopStandIn.Step" the type is
            // "UnityEngine.PlayerLoopStandIn" and the member is Step. n > 0 keeps at least one
            // member.
            for (int n = Part.Length - 1; n > 0; n--)
            {
                Type = GetType(string.Join(".", Part.Take(n)));
                if (Type != null)
                {
                    Members = Part.Skip(n).ToArray();
                    return;
                }
            }
            throw new ArgumentException("no type in " + Path);
        }

        static object Member(Type Type, object Target, string Name)
        {
            int Bracket = Name.IndexOf('[');
            string Field = Bracket < 0 ? Name : Name.Substring(0, Bracket);
            // A field first, then a property of that name.
            FieldInfo f = Type.GetField(Field, es_All);
            object Value = f != null ? f.GetValue(Target) : Type.GetProperty(Field, es_All).GetValue(Target);
            if (Bracket >= 0)
                Value = ((System.Collections.IList)Value)[int.Parse(Name.Substring(Bracket + 1).TrimEnd(']'))];
            return Value;
        }

        object Walk(Type Type, object Target, string[] Members, int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                Target = Member(Type, Target, Members[i]);
                // The next member is looked up on the value's runtime type, not on its declared
                // type.
                Type = Target.GetType();
            }
            return Target;
        }

        internal object Get(string Path)
        {
            Type Type;
            string[] Members;
            Split(Path, out Type, out Members);
            // A null target reaches the type's statics.
            return Walk(Type, null, Members, Members.Length);
        }

        internal void Set(string Path, object Value)
        {
            Type Type;
            string[] Members;
            Split(Path, out Type, out Members);
            // Walks to the owner of the last member, which is then set on it.
            object Target = Walk(Type, null, Members, Members.Length - 1);
            Type t = Target != null ? Target.GetType() : Type;
            string Name = Members[Members.Length - 1];
            FieldInfo f = t.GetField(Name, es_All);
            if (f != null)
                f.SetValue(Target, Convert(Value, f.FieldType));
            else
                t.GetProperty(Name, es_All).SetValue(Target, Value);
        }

        internal object Call(string Path, params object[] Args)
        {
            Type Type;
            string[] Members;
            Split(Path, out Type, out Members);
            object Target = Walk(Type, null, Members, Members.Length - 1);
            return Call(Target != null ? Target.GetType() : Type, Target, Members[Members.Length - 1], Args);
        }

        object Call(Type Type, object Target, string Method, object[] Args)
        {
            // The first method of that name whose leading parameters take Args (a null fits any
            // type) and whose remaining parameters are all optional.
            MethodInfo m = Type.GetMethods(es_All).First(x => x.Name == Method && x.GetParameters().Length >= Args.Length
                && x.GetParameters().Skip(Args.Length).All(p => p.IsOptional)
                && x.GetParameters().Take(Args.Length).Select((p, i) => Args[i] == null || Fits(Args[i], p.ParameterType)).All(b => b));
            ParameterInfo[] Params = m.GetParameters();
            object[] Full = new object[Params.Length];
            for (int i = 0; i < Params.Length; i++)
                Full[i] = i < Args.Length ? Convert(Args[i], Params[i].ParameterType) : Params[i].DefaultValue;
            object Result = m.Invoke(Target, Full);
            for (int i = 0; i < Args.Length; i++)
                Args[i] = Full[i];              // out and ref values
            return Result;
        }

        static bool Fits(object Value, Type To)
        {
            Type t = To.IsByRef ? To.GetElementType() : To;
            // An int fits an enum parameter, and Convert turns it into the enum.
            return t.IsInstanceOfType(Value) || (t.IsEnum && Value is int);
        }

        static object Convert(object Value, Type To)
        {
            Type t = To.IsByRef ? To.GetElementType() : To;
            if (Value == null || t.IsInstanceOfType(Value)) return Value;
            if (t.IsEnum) return System.Enum.ToObject(t, Value);
            // Any other type goes through Convert.ChangeType, which throws on a value it cannot
            // turn into the target type.
            return System.Convert.ChangeType(Value, t);
        }
    }
}
