using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

// Online play, Steam and achievements. Each copy of the game runs in its own load context (its own statics), as a
// program of its own would; the game's web server runs on loopback. The copies are reached by reflection.
[CollectionDefinition("Network", DisableParallelization = true)]
public class NetworkCollection { }

[Collection("Network")]
public class NetworkTests : IDisposable
{
    // The network layer is in the build once CToo, CTooIni, CCfg (files issue), CGameSys, CMenuManagerSys, the Unity
    // stand-in's Input (menus issue), CCourt, CPlayer (match issue) and CGameTe (start issue) are; the achievements
    // once EAchievement and EAchievementStat are. Until then the copies can't run the game's code.

    readonly string m_Profile = Path.Combine(Path.GetTempPath(), "tem2-net-" + Guid.NewGuid().ToString("N"));
    readonly string m_ProfileBak = Environment.GetEnvironmentVariable("TEM2_PROFILE");

    public NetworkTests()
    {
        Directory.CreateDirectory(m_Profile);
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Profile);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_ProfileBak);
        Directory.Delete(m_Profile, true);
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void TwoCopiesMeetThroughTheWebServerAndExchangeInputsAndMiscStates()
    {
        using (var Server = new CServer())
        {
            CCopy Host = NewOnlineCopy("Host Player"), Client = NewOnlineCopy("Client Player");

            Link(Host, Client);
            Assert.Equal(Client.Get("CNetworkSys.m_MyId"), Host.Get("CNetworkSys.m_OpponentId"));
            Assert.Equal(1200, Client.Get("CNetworkSys.m_OpponentElo"));
            Assert.Equal("Client Player", Host.Get("CGameTe.m_Court.m_Player[1].m_InfoBnk.Name"));
            Assert.Equal(true, Host.Get("CGameTe.m_Court.m_Player[1].m_Distant"));
            Assert.Equal(false, Client.Get("CGameTe.m_Court.m_Player[1].m_Distant"));

            // One frame: each copy's human pushes the stick and a button; each gets the other's input
            SetInput(Host, 0, 5, 7, 2);
            SetInput(Client, 1, 20, 3, 1);
            bool HostRan = false, ClientRan = false;
            WaitFor(() => (HostRan |= (bool)Host.Call("CGameTe.m_Network.InterfaceUpdated", false))
                        & (ClientRan |= (bool)Client.Call("CGameTe.m_Network.InterfaceUpdated", false)));
            Assert.Equal(1, Host.Get("CGameTe.m_Court.m_Player[1].m_Fire"));
            Assert.Equal(20, Host.Get("CGameTe.m_Court.m_Player[1].m_InputDirectionBit"));
            Assert.Equal(3, Host.Get("CGameTe.m_Court.m_Player[1].m_InputAmplitudeBit"));
            Assert.Equal(2, Client.Get("CGameTe.m_Court.m_Player[0].m_Fire"));
            Assert.Equal(Host.Get("CGameTe.m_Court.m_Player[0].m_Jx.m_f"), Client.Get("CGameTe.m_Court.m_Player[0].m_Jx.m_f"));
            Assert.Equal(Host.Get("CGameTe.m_Court.m_Player[0].m_Jy.m_f"), Client.Get("CGameTe.m_Court.m_Player[0].m_Jy.m_f"));
            Assert.NotEqual(0L, Client.Get("CGameTe.m_Court.m_Player[0].m_Jx.m_f"));

            // A misc state
            object Pause = Host.Enum("CNetworkSys+EMisc", "e_Pause");
            Host.Call("CNetwork.SendMiscState", Pause, false);
            WaitFor(() => Process(Client) && Client.Get("CNetworkSys.m_OtherPeerState").ToString() == "e_Pause");
            Assert.Equal(Convert.ToInt32(Pause), Client.Call("CToo.m_Ini.GetInt", "NW_Intern", "OtherPeerState", -1));

            // The host's game is listed with its opponent: nobody else can join it
            Client.Call("CNetworkSys.GetServerList");
            Assert.Equal(true, Client.Get("CNetworkSys.m_pServerList[0].Taken"));
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void ACopyThatQuitsDuringTheMatchIsNoticedAndLosesIt()
    {
        using (var Server = new CServer())
        {
            CCopy Host = NewOnlineCopy("Host Player"), Client = NewOnlineCopy("Client Player");
            Link(Host, Client);
            foreach (CCopy Copy in new[] { Host, Client })
                Copy.Set("CNetworkSys.m_Status", Copy.Enum("CNetworkSys+EStatus", "e_InProgress"));

            Client.Call("CNetworkSys.Uninit", false);      // its socket closes, as when the program dies

            WaitFor(() => Process(Host) && Host.Get("CNetworkSys.m_Status").ToString() == "e_Error");
            Assert.Equal(1, Host.Get("CGameTe.m_WinMatch"));        // the host's team wins
            Assert.Equal(-3f, Host.Get("CGameTe.m_NwTrialTime"));   // the other peer quit
            Assert.Equal(0, Host.Get("CNetworkRoot.m_NbPeer"));
        }
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void AchievementsAndStatsCountedByTheGameReachSteam()
    {
        CCopy Game = new CCopy();
        Game.Set("SteamManager.Initialized", true);        // this test's own call: a copy that Steam owns
        string[] AchievementID = (string[])Game.Get("CGame.m_AchievementID"), StatID = (string[])Game.Get("CGame.m_StatID");
        Game.Call("CAchievements.Init", Game.Get("CGame.es_SteamStatsVersion"), AchievementID, StatID,
            Game.Get(Game.New("CGame"), "m_AchievementStatType"), null);
        Assert.Equal(2, SteamStat(Game, "StatsVersion"));

        int Top10 = Array.IndexOf(AchievementID, "Rank10");
        Game.Call("CAchievements.UnlockAchievement", Game.Enum("EAchievement", Top10));
        Assert.True(SteamAchieved(Game, "Rank10"));
        Game.Call("CAchievements.ClearAchievement", Game.Enum("EAchievement", Top10));
        Assert.False(SteamAchieved(Game, "Rank10"));

        object Aces = Game.Enum("EAchievementStat", Array.IndexOf(StatID, "NbAce"));
        for (int i = 0; i < 9; i++)
            Game.Call("CAchievements.IncreaseStat", Aces, 1, false);
        Assert.Equal(9, SteamStat(Game, "NbAce"));
        Assert.Equal(9, Game.Call("CAchievements.GetStatInt", Aces));
        Assert.True(SteamAchieved(Game, "NbAce_1"));
        Assert.False(SteamAchieved(Game, "NbAce_10"));
        Game.Call("CAchievements.IncreaseStat", Aces, 1, true);
        Assert.True(SteamAchieved(Game, "NbAce_10"));             // the stat reached the achievement's count
    }

    // ---------------------------------------------------------------------------------------------
    [Fact]
    public void ACopyThatSteamDoesNotOwnStaysInTrial()
    {
        CCopy Game = new CCopy();
        Game.Set("CGameSys.m_Steam", true);                 // a Steam build; SteamManager answers "not owned"
        object Camera = Game.New("UnityEngine.GameObject", "Main Camera");     // CGameTe sits on the main camera
        Game.AddComponent(Camera, "UnityEngine.Camera");
        Game.AddComponent(Camera, "UnityEngine.AudioListener");
        object Main = Game.AddComponent(Camera, "CGameTe");
        Game.CallOn(Main, "FirstStaticInit", "Tennis.Ini");
        Game.CallOn(Main, "StaticInit", "Tennis Elbow Manager 2");

        Assert.Equal(false, Game.Get("SteamManager.Initialized"));
        Assert.Equal(true, Game.Get("CGameSys.m_ForcedTrial"));
        Assert.Equal(true, Game.Get("CGameSys.m_Trial"));
        Assert.Contains("SteamCP", (System.Collections.Generic.List<string>)Game.Get("UnityEngine.Analytics.Analytics.Events"));
    }

    // =============================================================================================
    // A copy set up as CGameTe.StaticInit sets the network up, with its player in NwGame_p1
    static CCopy NewOnlineCopy(string PlayerName)
    {
        var Copy = new CCopy();
        foreach (string Page in new[] { "KeepSessionAlive:TE4_SessionAlive", "ServerList:TE4_ServerList", "Server:TE4_Server", "ChatLog:TE4_ChatLog" })
            Copy.Set("CNetworkSys.m_p" + Page.Split(':')[0] + "Url", "http://games.example/tennis/online/" + Page.Split(':')[1] + ".php");
        Copy.Set("CToo.m_Ini", Copy.New("CTooIni", "Tennis.Ini"));
        Copy.Call("CToo.m_Ini.SetValue", "OnlineRanking", "Elo", 1200);
        Copy.Call("CToo.m_Ini.SetValue", "NwGame_p1", "Name", PlayerName);
        Copy.Call("CToo.m_Ini.SetValue", "NwGame_p1", "Soul", 1);
        return Copy;
    }

    // The host lists its game; the client finds it in the list, joins it; both say hello and send their players
    static void Link(CCopy Host, CCopy Client)
    {
        Assert.Equal(true, Host.Call("CNetworkSys.Host", 0));
        Assert.Equal("e_WaitingOpponent", Host.Get("CNetworkSys.m_Status").ToString());
        WaitFor(() => (bool)Client.Call("CNetworkSys.GetServerList") && (int)Client.Get("CNetworkSys.m_pServerList.Count") == 1);
        Client.Call("CNetwork.Connecting", Client.Call("CNetworkSys.Join", Client.Get("CNetworkSys.m_pServerList[0].Id")));
        Assert.Equal("e_Connecting", Client.Get("CNetworkSys.m_Status").ToString());

        WaitFor(() => Process(Host) && (int)Host.Get("CNetworkRoot.m_NbPeer") == 1);
        Host.Call("CNetwork.Connecting", (object)null);         // as CGameTe.Update does when the peer comes
        WaitFor(() => Process(Host) & Process(Client)
            && (int)Host.Get("CNetworkSys.m_OpponentId") != 0 && (bool)Client.Get("CGameTe.m_Court.m_Player[0].m_Distant"));
    }

    static void SetInput(CCopy Copy, int Slot, int Direction, int Amplitude, int Fire)
    {
        string Player = "CGameTe.m_Court.m_Player[" + Slot + "].";
        Copy.Set(Player + "m_InputDirectionBit", Direction);
        Copy.Set(Player + "m_InputAmplitudeBit", Amplitude);
        Copy.Set(Player + "m_Fire", Fire);
    }

    static bool Process(CCopy Copy)
    {
        Copy.Call("CGameTe.m_Network.Process");
        return true;
    }

    static bool SteamAchieved(CCopy Game, string Name)
    {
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

    static void WaitFor(Func<bool> Condition)
    {
        var Clock = System.Diagnostics.Stopwatch.StartNew();
        while (!Condition())
        {
            Assert.True(Clock.ElapsedMilliseconds < 5000, "timed out");
            Thread.Sleep(5);
        }
    }

    // The game's web server on loopback, where the copies' web addresses lead (TEM2_SERVER)
    sealed class CServer : IDisposable
    {
        readonly WebServer m_Server = new WebServer();

        internal CServer() { Environment.SetEnvironmentVariable("TEM2_SERVER", "127.0.0.1:" + m_Server.Start(0)); }

        public void Dispose()
        {
            m_Server.Stop();
            Environment.SetEnvironmentVariable("TEM2_SERVER", null);
        }
    }

    // A copy of the game's code and its stand-ins in a load context of its own
    sealed class CCopy : AssemblyLoadContext
    {
        const BindingFlags es_All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        readonly Assembly m_Game, m_Stubs;
        readonly System.Collections.Generic.Dictionary<string, Assembly> m_Loaded = new System.Collections.Generic.Dictionary<string, Assembly>();

        internal CCopy() : base(true)
        {
            m_Game = LoadFromAssemblyName(new AssemblyName("Assembly-CSharp"));
            m_Stubs = LoadFromAssemblyName(new AssemblyName("Stubs"));
        }

        protected override Assembly Load(AssemblyName Name)
        {
            if (Name.Name != "Assembly-CSharp" && Name.Name != "Stubs")
                return null;
            Assembly Loaded;
            if (!m_Loaded.TryGetValue(Name.Name, out Loaded))
                m_Loaded[Name.Name] = Loaded = LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, Name.Name + ".dll"));
            return Loaded;
        }

        Type GetType(string Name) { return m_Game.GetType(Name) ?? m_Stubs.GetType(Name); }

        internal object Enum(string Type, object Value)
        {
            Type t = GetType(Type);
            return Value is string ? System.Enum.Parse(t, (string)Value) : System.Enum.ToObject(t, Value);
        }

        internal object New(string Type, params object[] Args) { return Activator.CreateInstance(GetType(Type), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Args, null); }

        internal object AddComponent(object GameObject, string Type)
        {
            MethodInfo m = GameObject.GetType().GetMethods().First(x => x.Name == "AddComponent" && x.IsGenericMethod);
            return m.MakeGenericMethod(GetType(Type)).Invoke(GameObject, null);
        }

        // "Type.Member.Member[Index]...": the longest dotted prefix that names a type, then its static members
        void Split(string Path, out Type Type, out string[] Members)
        {
            string[] Part = Path.Split('.');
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
                Type = Target.GetType();
            }
            return Target;
        }

        internal object Get(object Target, string Name) { return Member(Target.GetType(), Target, Name); }

        internal object Get(string Path)
        {
            Type Type;
            string[] Members;
            Split(Path, out Type, out Members);
            return Walk(Type, null, Members, Members.Length);
        }

        internal void Set(string Path, object Value)
        {
            Type Type;
            string[] Members;
            Split(Path, out Type, out Members);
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

        internal object CallOn(object Target, string Method, params object[] Args) { return Call(Target.GetType(), Target, Method, Args); }

        object Call(Type Type, object Target, string Method, object[] Args)
        {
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
            return t.IsInstanceOfType(Value) || (t.IsEnum && Value is int);
        }

        static object Convert(object Value, Type To)
        {
            Type t = To.IsByRef ? To.GetElementType() : To;
            if (Value == null || t.IsInstanceOfType(Value)) return Value;
            if (t.IsEnum) return System.Enum.ToObject(t, Value);
            return System.Convert.ChangeType(Value, t);
        }
    }
}
