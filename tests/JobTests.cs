using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of the design, each booting the game as the example does.</summary>
public class JobTests
{
    [Fact]
    public void Start()
    {
        Host.Boot();
        Host.Play(2);

        var app = GameObject.Find("_app");
        Assert.Equal("lobby", SceneManager.GetActiveScene().name);
        Assert.Same(app.GetComponent<GdGame>(), App.game);
        Assert.Same(app.GetComponent<GdTelemetry>(), App.telemetry);
        Assert.NotNull(App.prefabs.diggerCharacter);
        Assert.NotNull(GameObject.Find("Controls"));
    }
}
