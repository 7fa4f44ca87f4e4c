// Stand-in for Unity Gaming Services: Core, Authentication, Lobby and Relay. The servers are files in
// one folder that every running copy on this machine shares (GAME_SERVICES_DIR, by default
// "game-services" under the system temp folder), so a second copy can join the first one's game.
// Every call completes at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// Does nothing in this stub; Unity's InitializeAsync initializes the registered services
        /// before they can be used.
        /// </summary>
        public static Task InitializeAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// The shared folder: one JSON file a record, named kind-id.json.
    /// </summary>
    internal static class Store
    {
        private static string Folder => Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_SERVICES_DIR")
            ?? Path.Combine(Path.GetTempPath(), "game-services")).FullName;

        private static string PathOf(string kind, string id) => Path.Combine(Folder, $"{kind}-{id}.json");

        internal static T Load<T>(string kind, string id) where T : class
        {
            string path = PathOf(kind, id);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : null;
        }

        internal static void Save<T>(string kind, string id, T record) => File.WriteAllText(PathOf(kind, id), JsonSerializer.Serialize(record));

        internal static void Delete(string kind, string id) => File.Delete(PathOf(kind, id));

        internal static IEnumerable<string> Ids(string kind) =>
            Directory.GetFiles(Folder, kind + "-*.json").Select(f => Path.GetFileNameWithoutExtension(f).Substring(kind.Length + 1));

        internal static string NewCode()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            return new string(Enumerable.Range(0, 6).Select(_ => letters[System.Random.Shared.Next(letters.Length)]).ToArray());
        }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        /// <summary>
        /// Replaced by Engine.Reset, so each run starts signed out.
        /// </summary>
        public static AuthenticationService Instance { get; internal set; } = new AuthenticationService();

        public string PlayerId { get; private set; }

        /// <summary>
        /// A new random player each run, as an anonymous account on a fresh install.
        /// </summary>
        public Task SignInAnonymouslyAsync()
        {
            PlayerId = Guid.NewGuid().ToString("N");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Lobbies.Models
{
    public class Player
    {
        public string Id { get; set; }
    }

    public class DataObject
    {
        public enum VisibilityOptions
        {
            Public,
            Member,
            Private
        }

        public DataObject(VisibilityOptions visibility, string value)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
    }

    public class CreateLobbyOptions
    {
        public bool IsPrivate { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class Lobby
    {
        public string Id { get; set; }
        public string LobbyCode { get; set; }
        public string Name { get; set; }
        public string HostId { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsPrivate { get; set; }
        public List<Player> Players { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }
}

namespace Unity.Services.Lobbies
{
    using Unity.Services.Core;

    public class LobbyServiceException : Exception
    {
        public LobbyServiceException(string message) : base(message)
        {
        }
    }

    public class LobbyService
    {
        public static LobbyService Instance { get; } = new LobbyService();

        private static string Me => AuthenticationService.Instance.PlayerId;

        /// <summary>
        /// A null options parameter throws a NullReferenceException here, unlike Unity's
        /// CreateLobbyAsync, where options is optional.
        /// </summary>
        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options)
        {
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N"),
                LobbyCode = Store.NewCode(),
                Name = lobbyName,
                HostId = Me,
                MaxPlayers = maxPlayers,
                IsPrivate = options.IsPrivate,
                Players = new List<Player> { new Player { Id = Me } },
                Data = options.Data
            };
            Store.Save("lobby", lobby.Id, lobby);
            return Task.FromResult(lobby);
        }

        public Task<Lobby> JoinLobbyByCodeAsync(string lobbyCode)
        {
            var lobby = Store.Ids("lobby").Select(id => Store.Load<Lobby>("lobby", id)).FirstOrDefault(l => l?.LobbyCode == lobbyCode)
                ?? throw new LobbyServiceException($"No lobby has the code {lobbyCode}");
            if (lobby.Players.All(p => p.Id != Me))
            {
                if (lobby.Players.Count >= lobby.MaxPlayers)
                    throw new LobbyServiceException("The lobby is full");
                lobby.Players.Add(new Player { Id = Me });
                Store.Save("lobby", lobby.Id, lobby);
            }
            return Task.FromResult(lobby);
        }

        public Task<Lobby> GetLobbyAsync(string lobbyId) => Task.FromResult(Find(lobbyId));

        public Task DeleteLobbyAsync(string lobbyId)
        {
            Store.Delete("lobby", Find(lobbyId).Id);
            return Task.CompletedTask;
        }

        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            var lobby = Find(lobbyId);
            lobby.Players.RemoveAll(p => p.Id == playerId);
            Store.Save("lobby", lobbyId, lobby);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only checks that the lobby still exists. Lobbies here never go inactive, while the real
        /// service marks a lobby inactive once its host stops sending heartbeats.
        /// </summary>
        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            Find(lobbyId);
            return Task.CompletedTask;
        }

        private static Lobby Find(string lobbyId) =>
            Store.Load<Lobby>("lobby", lobbyId) ?? throw new LobbyServiceException("The lobby no longer exists");
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; set; }
    }

    public class JoinAllocation : Allocation
    {
        internal ulong ClientId { get; set; }
    }

    /// <summary>
    /// What the transport needs to reach the relay: the allocation and this side's client id.
    /// </summary>
    public struct RelayServerData
    {
        internal Guid AllocationId;
        internal ulong ClientId;
    }
}

namespace Unity.Services.Relay
{
    using Unity.Services.Core;

    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message)
        {
        }
    }

    public static class AllocationUtils
    {
        /// <summary>
        /// The connectionType argument is ignored here, whereas Unity uses it to choose the relay
        /// endpoint (such as udp, dtls or wss).
        /// </summary>
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType)
        {
            return new RelayServerData { AllocationId = allocation.AllocationId, ClientId = (allocation as JoinAllocation)?.ClientId ?? 0 };
        }
    }

    public class RelayService
    {
        /// <summary>
        /// One host allocation: its join codes and the clients that joined it.
        /// </summary>
        internal class Record
        {
            public List<string> JoinCodes { get; set; } = new List<string>();
            public List<ulong> Clients { get; set; } = new List<ulong>();
            public ulong LastClientId { get; set; }
        }

        public static RelayService Instance { get; } = new RelayService();

        /// <summary>
        /// maxConnections is ignored, so any number of clients can join the allocation, unlike
        /// Unity Relay, which refuses joins beyond it.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            var allocation = new Allocation { AllocationId = Guid.NewGuid() };
            Store.Save("relay", allocation.AllocationId.ToString(), new Record());
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            var record = Store.Load<Record>("relay", allocationId.ToString()) ?? throw new RelayServiceException("Unknown allocation");
            string code = Store.NewCode();
            record.JoinCodes.Add(code);
            Store.Save("relay", allocationId.ToString(), record);
            return Task.FromResult(code);
        }

        /// <summary>
        /// Registers the joiner on the host's allocation with the next client id.
        /// </summary>
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            foreach (string id in Store.Ids("relay"))
            {
                var record = Store.Load<Record>("relay", id);
                if (record == null || !record.JoinCodes.Contains(joinCode))
                    continue;
                record.Clients.Add(++record.LastClientId);
                Store.Save("relay", id, record);
                return Task.FromResult(new JoinAllocation { AllocationId = Guid.Parse(id), ClientId = record.LastClientId });
            }
            throw new RelayServiceException($"No relay has the join code {joinCode}");
        }

        /// <summary>
        /// The clients on an allocation, or null once its host has closed it.
        /// </summary>
        internal List<ulong> ClientsOf(Guid allocationId) => Store.Load<Record>("relay", allocationId.ToString())?.Clients;

        internal void Leave(Guid allocationId, ulong clientId)
        {
            var record = Store.Load<Record>("relay", allocationId.ToString());
            if (record == null)
                return;
            record.Clients.Remove(clientId);
            Store.Save("relay", allocationId.ToString(), record);
        }

        internal void Close(Guid allocationId) => Store.Delete("relay", allocationId.ToString());
    }
}
