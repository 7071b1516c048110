using UnityEngine;

/// <summary>
/// Spawned and controlled by the host: Dig picks the Digger and Do the Ghost. Each peer then starts
/// its game once, the controller's with the pick and the other with the other character.
/// </summary>
public class CharacterSelectionScreen : Bolt.EntityBehaviour<ICharacterSelectionState>
{
	private bool gameStarted;

	public override void SimulateController()
	{
		if (state.Character != (int)PlayableCharacter.None)
			return;

		if (App.input.GetButtonDown(Axis.Dig))
			state.Character = (int)PlayableCharacter.Digger;
		else if (App.input.GetButtonDown(Axis.Do))
			state.Character = (int)PlayableCharacter.Ghost;
	}

	void Update()
	{
		var pick = (PlayableCharacter)state.Character;
		if (gameStarted || pick == PlayableCharacter.None)
			return;

		gameStarted = true;
		if (!entity.HasControl)
			pick = pick == PlayableCharacter.Digger ? PlayableCharacter.Ghost : PlayableCharacter.Digger;
		App.game.StartGame(pick);
	}
}
