// The start: does what the Unity player does at launch, and no more. It boots the game's assembly in the engine
// stand-in (its [RuntimeInitializeOnLoadMethod] methods), builds the first scene and runs frames, printing the log.
using System;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 60;
        for (var i = 0; i < args.Length - 1; i++)
            if (args[i] == "--frames")
                frames = int.Parse(args[i + 1]);

        EngineLoop.Boot(Assembly.Load("Assembly-CSharp"));
        EngineLoop.RunUntil(() => EngineLoop.QuitRequested, frames);
        Debug.Log($"Player stopped after {Time.frameCount} frames");
        return 0;
    }
}
