// Stand-in for Photon Bolt (namespace Bolt): launcher, entities, state, events and prefab ids.
// Not Bolt's code. It works inside one process and replicates nothing to another process: this
// peer owns and controls what it makes or attaches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using Bolt.Matchmaking;
using UdpKit;
using UnityEngine;

public static class BoltLauncher
{
    public static void StartSinglePlayer() => BoltNetwork.Start(single: true);
    public static void StartClient() => BoltNetwork.Start(client: true);
    public static void StartServer() => BoltNetwork.Start(server: true);
}

public static partial class BoltNetwork
{
    private static readonly Dictionary<PrefabId, GameObject> prefabs = new Dictionary<PrefabId, GameObject>();
    internal static readonly List<Type> tokenTypes = new List<Type>();

    public static bool IsRunning { get; private set; }
    public static bool IsServer { get; private set; }
    public static bool IsClient { get; private set; }
    public static bool IsSinglePlayer { get; private set; }

    internal static void Start(bool single = false, bool client = false, bool server = false)
    {
        (IsRunning, IsSinglePlayer, IsClient, IsServer) = (true, single, client, server);
        foreach (var listener in Engine.Live<GlobalEventListenerBase>().Where(l => l.enabled).ToList()) listener.BoltStartBegin();
    }

    public static void ShutdownImmediate()
    {
        if (IsServer) BoltMatchmaking.RemoveSession();
        IsRunning = IsSinglePlayer = IsClient = IsServer = false;
    }

    public static void RegisterTokenClass<T>() where T : IProtocolToken, new()
    {
        if (!tokenTypes.Contains(typeof(T))) tokenTypes.Add(typeof(T));
    }

    /// <summary>The host's registry of templates for prefab ids.</summary>
    public static void RegisterPrefab(PrefabId id, GameObject template) => prefabs[id] = template;

    public static BoltEntity Instantiate(GameObject template) => Attach(UnityEngine.Object.Instantiate(template));

    public static BoltEntity Instantiate(GameObject template, Vector3 position, Quaternion rotation)
        => Attach(UnityEngine.Object.Instantiate(template, position, rotation));

    public static BoltEntity Instantiate(PrefabId id, Vector3 position, Quaternion rotation) => Instantiate(prefabs[id], position, rotation);

    public static BoltEntity Attach(GameObject gameObject)
    {
        var entity = gameObject.GetComponent<BoltEntity>();
        entity.attached = true;
        foreach (var b in entity.Behaviours) b.Attached();
        return entity;
    }

    public static void Destroy(GameObject gameObject)
    {
        gameObject.GetComponent<BoltEntity>()?.Detach();
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>The Bolt tick of the player loop: SimulateController for what this peer controls.</summary>
    internal static void Tick()
    {
        if (!IsRunning) return;
        // This stub calls only SimulateController, on the entities this peer controls. Bolt also
        // calls SimulateOwner on the entities a peer owns.
        foreach (var entity in Engine.Live<BoltEntity>().Where(e => e.HasControl).ToList()) {
            foreach (var b in entity.Behaviours) {
                if (entity.HasControl && b.isActiveAndEnabled) b.SimulateController();
            }
        }
    }

    internal static void Reset()
    {
        ShutdownImmediate();
        prefabs.Clear();
        tokenTypes.Clear();
    }
}

public class BoltEntity : MonoBehaviour
{
    internal bool attached, control;
    internal object state;

    public bool IsAttached => attached && this;
    /// <summary>
    /// Here every attached entity counts as owned. In Bolt, only the peer that instantiated an
    /// entity owns it, and the other peers hold proxies.
    /// </summary>
    public bool IsOwner => IsAttached;
    public bool HasControl => IsAttached && control;
    public bool IsControllerOrOwner => IsOwner || HasControl;
    internal EntityBehaviour[] Behaviours => gameObject.GetComponents<EntityBehaviour>();

    public void TakeControl()
    {
        control = true;
        foreach (var b in Behaviours) b.ControlGained();
    }

    internal void Detach()
    {
        if (!attached) return;
        foreach (var b in Behaviours) b.Detached();
        attached = control = false;
    }

    internal override void Destroying() => Detach();

    internal override void Cloned(Component source, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
    {
        attached = control = false;
        state = null;
    }
}

public class BoltConnection
{
    public string Name;
}

namespace Bolt
{
    public struct PrefabId
    {
        public int Value;
        public PrefabId(int value) => Value = value;
    }

    public enum ReliabilityModes { Unreliable, ReliableOrdered }

    public enum EntityTargets { Everyone, EveryoneExceptOwner, OnlyControllerAndOwner }

    public abstract class EntityBehaviour : MonoBehaviour
    {
        public BoltEntity entity => GetComponent<BoltEntity>();
        public virtual void Attached() { }
        public virtual void Detached() { }
        public virtual void ControlGained() { }
        public virtual void SimulateController() { }
    }

    public abstract class EntityBehaviour<TState> : EntityBehaviour where TState : IState
    {
        public TState state => (TState)(entity.state ??= DispatchProxy.Create<TState, StateProxy>());
    }

    public abstract class EntityEventListenerBase<TState> : EntityBehaviour<TState> where TState : IState { }

    public abstract class GlobalEventListenerBase : MonoBehaviour
    {
        public virtual void BoltStartBegin() { }
    }

    /// <summary>A state's replicated transform; SetTransforms binds it to the local one.</summary>
    public class NetworkTransform
    {
        public Transform Transform { get; internal set; }
    }

    public interface IState
    {
        Animator Animator { get; }
        void SetTransforms(NetworkTransform networkTransform, Transform transform);
        void SetAnimator(Animator animator);
    }

    /// <summary>The state of an entity, made at run time for the schema's interface: properties keep
    /// their values, and a trigger X() calls what was added to OnX.</summary>
    public class StateProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("get_")) {
                if (!values.TryGetValue(name.Substring(4), out var value)) {
                    var type = method.ReturnType;
                    value = type == typeof(NetworkTransform) ? new NetworkTransform() : type.IsValueType ? Activator.CreateInstance(type) : null;
                    values[name.Substring(4)] = value;
                }
                return value;
            }
            if (name.StartsWith("set_")) values[name.Substring(4)] = args[0];
            else if (name == nameof(IState.SetTransforms)) ((NetworkTransform)args[0]).Transform = (Transform)args[1];
            else if (name == nameof(IState.SetAnimator)) values[nameof(IState.Animator)] = args[0];
            else if (values.TryGetValue("On" + name, out var trigger)) (trigger as Action)?.Invoke();
            return null;
        }
    }

    public abstract class Event
    {
        protected BoltEntity entity;
        protected EntityTargets targets;
        /// <summary>
        /// Reliability is stored but has no effect in this stub. In Bolt it decides whether an
        /// event is resent.
        /// </summary>
        protected ReliabilityModes reliability = ReliabilityModes.ReliableOrdered;

        /// <summary>A global event reaches every enabled global listener; an entity event reaches its
        /// entity's listeners where the targets include this peer.</summary>
        public void Send()
        {
            // Events reach only listeners in this process. Bolt also sends them over the network
            // to the connected peers.
            if (entity is null) {
                foreach (var listener in Engine.Live<GlobalEventListenerBase>().Where(l => l.enabled).ToList()) listener.Send("OnEvent", this);
                return;
            }
            var here = targets == EntityTargets.Everyone
                || targets == EntityTargets.EveryoneExceptOwner && !entity.IsOwner
                || targets == EntityTargets.OnlyControllerAndOwner && entity.IsControllerOrOwner;
            if (!here || !entity) return;
            foreach (var b in entity.Behaviours.Where(b => b.enabled)) b.Send("OnEvent", this);
        }
    }
}

namespace Bolt.Utils
{
    /// <summary>Placeholder: the game imports Bolt.Utils and uses nothing from it.</summary>
    public static class BoltUtils { }
}
