using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine with the example's game scene loaded and a fixed seed,
/// as the program starts it; nothing is printed.
/// </summary>
public abstract class GameTest
{
    protected readonly Session session;

    protected GameTest()
    {
        Engine.Log = TextWriter.Null;
        session = new Session();
        Random.InitState(7);
    }
}
