/*
 * Declares the entity states, events and prefab id that the game scripts share. EntityBehaviour's
 * state turns each state interface into a StateProxy: its properties keep their values, and a
 * method such as Spawn calls the action stored in the matching On property. Events are plain
 * classes made through a static Create. Entity events carry their entity and targets, while global
 * ones carry none. The listener classes give an empty OnEvent for each event, so a behaviour
 * overrides only the events it handles.
 */
using Bolt;
using UnityEngine;

/// <summary>
/// The project's Bolt assets: entity states, events and prefab ids that the scripts use.
/// </summary>
public interface IGhostState : IState
{
    NetworkTransform Transform { get; }
    NetworkTransform BallTransform { get; }
    Vector3 Velocity { get; set; }
    Vector3 BallVelocity { get; set; }
    bool IsDashing { get; set; }
    bool IsStrained { get; set; }
    bool CanDash { get; set; }
}

public interface IHopperState : IState
{
    NetworkTransform Transform { get; }
    Vector3 Velocity { get; set; }
}

public interface IHopperSpawnerState : IState
{
    /// <summary>
    /// Spawn calls whatever action was assigned to OnSpawn. If none was assigned, the call does
    /// nothing.
    /// </summary>
    System.Action OnSpawn { get; set; }
    void Spawn();
}

public interface ILavaState : IState
{
    float Height { get; set; }
    float Intensity { get; set; }
}

public interface IShovelState : IState
{
    NetworkTransform Transform { get; }
    int Rotation { get; set; }
    bool Collided { get; set; }
}

public interface IDiggerState : IState
{
    NetworkTransform Transform { get; }
}

public interface ICharacterSelectionState : IState
{
    /// <summary>
    /// Stores a PlayableCharacter as an int. It reads 0 until set, and CharacterSelectionScreen
    /// treats None as no pick yet.
    /// </summary>
    int Character { get; set; }
}

public class BlockAddEvent : Bolt.Event
{
    public Vector3 BlockPosition { get; set; }
    public int BlockType { get; set; }
    public int Direction { get; set; }
    /// <summary>
    /// Create sets no entity, so Send delivers this event to every enabled global listener.
    /// </summary>
    public static BlockAddEvent Create() => new BlockAddEvent();
}

public class BlockRemoveEvent : Bolt.Event
{
    public Vector3 BlockPosition { get; set; }
    public int Direction { get; set; }
    public static BlockRemoveEvent Create() => new BlockRemoveEvent();
}

public class NextLevelEvent : Bolt.Event
{
    /// <summary>
    /// Lets the sender choose the reliability; the other events keep ReliableOrdered.
    /// </summary>
    public static NextLevelEvent Create(ReliabilityModes mode) => new NextLevelEvent { reliability = mode };
}

public class SwitchCharacterEvent : Bolt.Event
{
    public static SwitchCharacterEvent Create() => new SwitchCharacterEvent();
}

public class HopperPoppedEvent : Bolt.Event
{
    /// <summary>
    /// An entity event reaches only that entity's behaviours, and only where targets include this
    /// peer.
    /// </summary>
    public static HopperPoppedEvent Create(BoltEntity entity, EntityTargets targets) => new HopperPoppedEvent { entity = entity, targets = targets };
}

public class ShovelPickedUpEvent : Bolt.Event
{
    public static ShovelPickedUpEvent Create(BoltEntity entity, EntityTargets targets) => new ShovelPickedUpEvent { entity = entity, targets = targets };
}

public static class BoltPrefabs
{
    /// <summary>
    /// Prefab id 1, under which Host registers the bat template.
    /// </summary>
    public static readonly PrefabId BatEnemy = new PrefabId(1);
}

namespace Bolt
{
    public class GlobalEventListener : GlobalEventListenerBase
    {
        /// <summary>
        /// Each overload is empty, so a listener overrides only the events it handles.
        /// </summary>
        public virtual void OnEvent(BlockAddEvent evnt) { }
        public virtual void OnEvent(BlockRemoveEvent evnt) { }
        public virtual void OnEvent(NextLevelEvent evnt) { }
        public virtual void OnEvent(SwitchCharacterEvent evnt) { }
    }

    public class EntityEventListener<TState> : EntityEventListenerBase<TState> where TState : IState
    {
        public virtual void OnEvent(HopperPoppedEvent evnt) { }
        public virtual void OnEvent(ShovelPickedUpEvent evnt) { }
    }
}
