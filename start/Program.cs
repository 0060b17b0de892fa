/*
 * Builds the game scene from the Assets folder, then runs EngineLoop in real time on console
 * input.
 */
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scene.Build(Scene.AssetsDir());
        EngineLoop.RealTime = true;
        EngineLoop.Run(Console.In);
    }
}
