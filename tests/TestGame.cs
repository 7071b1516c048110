using System;

/// <summary>Boots the game as the example does, opens the game scene in single player and picks a character.</summary>
internal static class TestGame
{
    public static void Begin(string pick = null, int frames = 100, Action after = null)
    {
        Host.Boot();
        Host.Play(2);
        Host.Play(5, "Dig");
        Host.Play(60);
        if (pick == null) return;
        Host.Play(5, pick);
        Host.Play(frames, new string[0], after);
    }
}
