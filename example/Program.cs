using System;
using UnityEngine;
using UnityEngine.PostProcessing;

// The program's start: it does the Unity player's part and no more. It builds the main scene as the game's scene
// gives it (the camera object carrying CGameTe, with a Camera and an AudioListener, the split-screen camera, the
// 3D menu camera and the serialized fields), then runs the player loop frame after frame until the game quits or
// the given number of frames has passed. Keys typed on the standard input drive the game (see README.md).
//
//     dotnet run --project example [-- MaxFrames]
internal static class Program
{
    private static int Main(string[] Args)
    {
        int MaxFrames = Args.Length > 0 ? int.Parse(Args[0]) : int.MaxValue;
        BuildMainScene();
        PlayerLoopStandIn.ReadStandardInput();
        PlayerLoopStandIn.Run(MaxFrames);
        if (!PlayerLoopStandIn.hasQuit)
        {
            Application.Quit();
            PlayerLoopStandIn.Step();
        }
        return 0;
    }

    // The main scene: what Unity loads before the first frame
    internal static CGameTe BuildMainScene()
    {
        Resources.folder = System.IO.Path.Combine(CTooFile.GetBasePath(), "Resources");   // the art built into the player
        GameObject SplitCam = new GameObject("SplitCamera");
        SplitCam.AddComponent<Camera>().enabled = false;
        GameObject MenuCam = new GameObject("CameraMenu3D");
        MenuCam.AddComponent<Camera>();

        GameObject Main = new GameObject("Main Camera");
        Main.SetActive(false);          // the fields are set before Awake, as the scene sets them
        Main.AddComponent<Camera>();
        Main.AddComponent<AudioListener>();
        CGameTe Game = Main.AddComponent<CGameTe>();
        Game.m_SplitCam = SplitCam.GetComponent<Camera>();
        Game.m_CameraMenu3D = MenuCam.GetComponent<Camera>();
        Game.m_TextMaterialOutdoor2D = new Material(Shader.Find("Standard")) { name = "TextOutdoor2D" };
        Game.m_TextMaterialIndoor2D = new Material(Shader.Find("Standard")) { name = "TextIndoor2D" };
        Game.m_PostProcessingOutdoor = new PostProcessingProfile();
        Game.m_PostProcessingIndoor = new PostProcessingProfile();
        Main.SetActive(true);
        return Game;
    }
}
