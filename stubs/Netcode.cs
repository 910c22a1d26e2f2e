// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and the allocator it takes (Unity.Collections):
// spawned network objects, and named messages carried as real bytes between the network managers of one process.
// A message waits until the host's next network tick (DeliverMessages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp
    }
}

namespace Unity.Netcode
{
    using Unity.Collections;

    public enum NetworkDelivery
    {
        ReliableSequenced,
        ReliableFragmentedSequenced
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        internal static readonly List<NetworkManager> all = new List<NetworkManager>();

        public static NetworkManager Singleton { get; set; }

        public bool IsServer { get; set; }

        public ulong LocalClientId { get; set; }

        public List<ulong> ConnectedClientsIds { get; } = new List<ulong>();

        public CustomMessagingManager CustomMessagingManager { get; private set; }

        void Awake()
        {
            CustomMessagingManager = new CustomMessagingManager(this);
            all.Add(this);
        }
    }

    public class NetworkObject : Component
    {
        public bool IsSpawned { get; private set; }

        public void Spawn()
        {
            IsSpawned = true;
            foreach (NetworkBehaviour behaviour in gameObject.GetComponents<NetworkBehaviour>())
            {
                behaviour.OnNetworkSpawn();
            }
        }

        /// <summary>
        /// This stub's Despawn calls no OnNetworkDespawn, unlike Netcode, which calls it on each
        /// NetworkBehaviour of the object.
        /// </summary>
        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy)
            {
                Destroy(gameObject);
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();

        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;

        public virtual void OnNetworkSpawn()
        {
        }
    }

    /// <summary>A value the server sets and every client reads; one process holds one object for all.</summary>
    public class NetworkVariable<T>
    {
        public T Value { get; set; }
    }

    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    public class CustomMessagingManager
    {
        static readonly Queue<(NetworkManager to, ulong from, string name, byte[] payload)> _inFlight =
            new Queue<(NetworkManager, ulong, string, byte[])>();

        readonly NetworkManager _owner;
        readonly Dictionary<string, HandleNamedMessageDelegate> _handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager owner)
        {
            _owner = owner;
        }

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback)
        {
            _handlers[name] = callback;
        }

        /// <summary>
        /// The delivery mode is ignored in this stub, where every message joins one queue in send
        /// order; Netcode honours it.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream,
            NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            NetworkManager to = NetworkManager.all.FirstOrDefault(m => m.LocalClientId == clientId);
            if (to != null)
            {
                _inFlight.Enqueue((to, _owner.LocalClientId, messageName, messageStream.ToArray()));
            }
        }

        /// <summary>One network tick: the messages sent before it reach their handlers, the receiver being
        /// Singleton while its handler runs. True when any message was delivered.</summary>
        public static bool DeliverMessages()
        {
            int count = _inFlight.Count;
            for (int i = 0; i < count; i++)
            {
                var (to, from, name, payload) = _inFlight.Dequeue();
                if (!to.CustomMessagingManager._handlers.TryGetValue(name, out HandleNamedMessageDelegate handler))
                {
                    continue;
                }
                // Netcode keeps one Singleton for the process; this stub points it at the
                // receiving manager only while the handler runs.
                NetworkManager previous = NetworkManager.Singleton;
                NetworkManager.Singleton = to;
                try
                {
                    handler(from, new FastBufferReader(payload));
                }
                finally
                {
                    NetworkManager.Singleton = previous;
                }
            }
            return count > 0;
        }
    }

    public class FastBufferWriter : IDisposable
    {
        readonly MemoryStream _bytes = new MemoryStream();
        readonly BinaryWriter _writer;
        readonly int _size;

        /// <summary>
        /// The allocator is ignored here; in Netcode it picks the native memory the writer takes,
        /// which Dispose frees.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator)
        {
            _size = size;
            _writer = new BinaryWriter(_bytes);
        }

        public void WriteValueSafe(in byte value)
        {
            Reserve(1);
            _writer.Write(value);
        }

        /// <summary>The length, then each element.</summary>
        public void WriteValueSafe(int[] value)
        {
            Reserve(4 + 4 * value.Length);
            _writer.Write(value.Length);
            foreach (int each in value)
            {
                _writer.Write(each);
            }
        }

        void Reserve(int bytes)
        {
            if (_bytes.Length + bytes > _size)
            {
                throw new OverflowException("Writing past the end of the buffer");
            }
        }

        internal byte[] ToArray()
        {
            _writer.Flush();
            return _bytes.ToArray();
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }

    public class FastBufferReader
    {
        readonly BinaryReader _reader;

        internal FastBufferReader(byte[] payload)
        {
            _reader = new BinaryReader(new MemoryStream(payload));
        }

        public void ReadValueSafe(out int[] value)
        {
            value = new int[_reader.ReadInt32()];
            for (int i = 0; i < value.Length; i++)
            {
                value[i] = _reader.ReadInt32();
            }
        }
    }
}
