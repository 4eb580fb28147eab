// Stand-in for the game's players (RoR2): NetworkUser, LocalUser/LocalUserManager, PlayerCharacterMasterController, UserProfile and its XML (XmlUtility).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instancesList.AsReadOnly();

        public LocalUser localUser;
        public CharacterMaster master;
        public BodyIndex bodyIndexPreference = BodyIndex.None;
        public string userName => localUser?.userProfile?.name ?? name;

        void OnEnable() { if (!instancesList.Contains(this)) instancesList.Add(this); }
        void OnDisable() => instancesList.Remove(this);

        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    }

    public class LocalUser
    {
        public int id;
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public UI.MPEventSystem eventSystem;
        public Rewired.Player inputPlayer;
        public CameraRigController cameraRigController;
        public CharacterMaster cachedMaster => currentNetworkUser ? currentNetworkUser.master : null;
        public CharacterBody cachedBody => currentNetworkUser ? currentNetworkUser.GetCurrentBody() : null;
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> localUsersList = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsersList.AsReadOnly();

        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;

        // Signs a profile in as a local player.
        public static LocalUser AddUser(UserProfile profile)
        {
            var user = new LocalUser { id = localUsersList.Count + 1, userProfile = profile ?? new UserProfile { name = "Player" } };
            // Its input player and the event system its menus are driven by.
            user.inputPlayer = Rewired.ReInput.players.AddPlayer("Player" + user.id);
            var events = new GameObject("MPEventSystem Player" + user.id);
            UnityEngine.Object.DontDestroyOnLoad(events);
            user.eventSystem = events.AddComponent<UI.MPEventSystem>();
            user.eventSystem.player = user.inputPlayer;
            localUsersList.Add(user);
            return user;
        }

        // The host's players: signs in a default user when nobody is, and gives each local user a NetworkUser.
        public static void EnsureNetworkUsers()
        {
            if (localUsersList.Count == 0) AddUser(null);
            foreach (var user in localUsersList)
            {
                if (user.currentNetworkUser) continue;
                // The NetworkUser object is built right here for each local user; in the game it
                // is the network manager that spawns one for each player who joins.
                var go = new GameObject("NetworkUser");
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent<NetworkIdentity>().isLocalPlayer = true;
                var networkUser = go.AddComponent<NetworkUser>();
                networkUser.localUser = user;
                user.currentNetworkUser = networkUser;
                if (NetworkServer.active) NetworkServer.Spawn(go);
            }
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();

        public NetworkUser networkUser;
        CharacterMaster cachedMaster;
        public CharacterMaster master => cachedMaster ? cachedMaster : cachedMaster = GetComponent<CharacterMaster>();
        public bool isConnected => networkUser;

        void OnEnable() { if (!list.Contains(this)) list.Add(this); }
        void OnDisable() => list.Remove(this);
    }

    public class UserProfile
    {
        public string name = "";
        public string survivorPreference;
        // Every other saved value, by element name.
        public readonly Dictionary<string, string> values = new Dictionary<string, string>();
    }

    public static class XmlUtility
    {
        // Reads a profile document: <UserProfile><name>..</name><survivorPreference>..</survivorPreference>..</UserProfile>.
        public static UserProfile FromXml(XDocument doc) => On.RoR2.XmlUtility.Call(FromXmlBody, doc);

        static UserProfile FromXmlBody(XDocument doc)
        {
            if (doc?.Root == null) return null;
            var profile = new UserProfile();
            foreach (var element in doc.Root.Elements())
            {
                string key = element.Name.LocalName;
                if (key == "name") profile.name = element.Value;
                else if (key == "survivorPreference") profile.survivorPreference = element.Value;
                else profile.values[key] = element.Value;
            }
            return profile;
        }
    }
}
