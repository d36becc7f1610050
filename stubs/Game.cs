// Stand-in for the game's own classes that the plugin reads and patches.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Level : ScriptableObject
{
    public string NarrativeName;
}

public class RunManager : MonoBehaviour
{
    private static readonly Random Random = new Random();

    public List<Level> levels = new List<Level>();
    public Level levelCurrent;

    // Harmony redirects these compiled methods, so none of them may be inlined past a patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(bool _completedLevel, bool _levelFailed)
    {
        if (_completedLevel) SetRunLevel();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRunLevel()
    {
        levelCurrent = levels[Random.Next(levels.Count)];
    }
}
