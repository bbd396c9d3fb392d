using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of every test: each starts from a cleared scene of the stand-in engine.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest()
    {
        Engine.Reset();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    protected static GameObject Make(string name, params Type[] components)
    {
        return new GameObject(name, components);
    }
}
