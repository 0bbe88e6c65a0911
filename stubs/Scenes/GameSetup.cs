// Stand-in for the Unity scenes and prefabs, built in code: Boot resets the engine, host and plugins and registers every scene and prefab (the build settings).
using UnityEngine;

public static class GameSetup
{
    public static void Boot()
    {
        EngineLoop.Reset();
        AndroidHost.Reset();
        NativeGallery.Reset();

        EngineLoop.RegisterScene("LevelSelection", Scenes.LevelSelection);
        EngineLoop.RegisterScene("GamePlay", Scenes.GamePlay);
        EngineLoop.RegisterScene("Teach1", Scenes.TeachOneAxis);
        EngineLoop.RegisterScene("Teach2", Scenes.TeachOneAxis);
        EngineLoop.RegisterScene("Teach3", Scenes.Teach3);
        EngineLoop.RegisterScene("Teach4", Scenes.Teach4);
        EngineLoop.RegisterScene("Share", Scenes.Share);
        EngineLoop.RegisterScene("TeachShare", Scenes.TeachShare);
        EngineLoop.RegisterScene("Restart", Scenes.Restart);

        EngineLoop.RegisterPrefab("Start", Scenes.StartObject);
        for (int level = 1; level <= Scenes.LevelCount; level++)
        {
            int n = level;
            EngineLoop.RegisterPrefab("prefabs/" + n, () => Scenes.Level(n));
        }
    }
}
