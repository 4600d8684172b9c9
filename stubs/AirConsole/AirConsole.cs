// Stand-in for the AirConsole service's Unity SDK (NDream.AirConsole): a plain in-memory screen written from what the game calls.
// The game sees AirConsole.instance with its events and calls; a host (a test or runner) drives the phones through the
// host-side calls at the bottom: Connect, Disconnect, Send, SetPremium, Ready, and reads what the game sent in `sentMessages` (or through the Sent event).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NDream.AirConsole
{
    public delegate void OnReady(string code);
    public delegate void OnMessage(int from, JToken data);
    public delegate void OnConnect(int deviceId);
    public delegate void OnDisconnect(int deviceId);
    public delegate void OnAdShow();
    public delegate void OnAdComplete(bool adWasShown);
    public delegate void OnGameEnd();
    public delegate void OnPremium(int deviceId);
    public delegate void OnPersistentDataLoaded(JToken data);

    public class AirConsole
    {
        // The one the game talks to. A host may replace it (Reset, or assign a fresh one) before the game subscribes.
        public static AirConsole instance = new AirConsole();

        public bool enabled = true;

        public event OnReady onReady;
        public event OnMessage onMessage;
        public event OnConnect onConnect;
        public event OnDisconnect onDisconnect;
        public event OnAdShow onAdShow;
        public event OnAdComplete onAdComplete;
        // Nothing in the stand-in ends the game, so onGameEnd is never raised.
#pragma warning disable CS0067
        public event OnGameEnd onGameEnd;
#pragma warning restore CS0067
        public event OnPremium onPremium;
        public event OnPersistentDataLoaded onPersistentDataLoaded;

        // Connected devices, in the order they connected.
        private readonly List<int> _connected = new List<int>();
        // Every device seen so far (kept after a disconnect).
        private readonly Dictionary<int, string> _nicknames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _uids = new Dictionary<int, string>();
        private readonly List<int> _premium = new List<int>();
        // Persistent data: uid -> {key: value}.
        private readonly Dictionary<string, JObject> _store = new Dictionary<string, JObject>();
        private bool _ready;

        // ---- Calls the game makes ----

        public void Message(int deviceId, object data)
        {
            // Nothing reaches a phone: the message is only recorded and raised through Sent.
            Record(deviceId, data);
        }

        public void Broadcast(object data)
        {
            Record(null, data);
        }

        // The earliest connected device that is still connected; -1 when none is.
        public int GetMasterControllerDeviceId()
        {
            return _connected.Count > 0 ? _connected[0] : -1;
        }

        // Devices that bought premium (only through SetPremium); a fresh list each call.
        public List<int> GetPremiumDeviceIds()
        {
            return new List<int>(_premium);
        }

        // Null for a device never seen.
        public string GetNickname(int deviceId)
        {
            string nickname;
            return _nicknames.TryGetValue(deviceId, out nickname) ? nickname : null;
        }

        // Null for a device never seen.
        public string GetUID(int deviceId)
        {
            string uid;
            return _uids.TryGetValue(deviceId, out uid) ? uid : null;
        }

        public void StorePersistentData(string key, JToken value, string uid)
        {
            if (uid == null)
                return;
            JObject data;
            if (!_store.TryGetValue(uid, out data))
            {
                data = new JObject();
                _store[uid] = data;
            }
            data[key] = value == null ? JValue.CreateNull() : value.DeepClone();
        }

        // Answers at once through onPersistentDataLoaded with {uid: {key: value, ...}} ({uid: {}} when nothing is stored).
        public void RequestPersistentData(List<string> uids)
        {
            JObject answer = new JObject();
            foreach (string uid in uids)
            {
                if (uid == null)
                    continue;
                JObject data;
                answer[uid] = _store.TryGetValue(uid, out data) ? data.DeepClone() : new JObject();
            }
            if (onPersistentDataLoaded != null)
                onPersistentDataLoaded(answer);
        }

        // Shows nothing: onAdShow, then onAdComplete(false).
        public void ShowAd()
        {
            if (onAdShow != null)
                onAdShow();
            if (onAdComplete != null)
                onAdComplete(false);
        }

        // ---- Host side ----

        // Everything the game sent, in order (also to devices no longer connected): DeviceId is null for a broadcast; Json is the data as sent (compact JSON).
        public readonly List<(int? DeviceId, string Json)> sentMessages = new List<(int? DeviceId, string Json)>();

        // Raised for every Message (deviceId) and Broadcast (null), with the object the game passed.
        public event Action<int?, object> Sent;

        // Puts a fresh instance in place (drops devices, data, subscribers and sent messages).
        public static void Reset()
        {
            instance = new AirConsole();
        }

        // Raises onReady once (later calls do nothing). Call it after the game has started and subscribed.
        public void Ready(string code = "")
        {
            if (_ready)
                return;
            _ready = true;
            if (onReady != null)
                onReady(code);
        }

        // A phone connects; uid defaults to "uid-<deviceId>". Connecting a device already connected throws.
        public void Connect(int deviceId, string nickname, string uid = null)
        {
            if (_connected.Contains(deviceId))
                throw new InvalidOperationException("Device " + deviceId + " is already connected.");
            _connected.Add(deviceId);
            _nicknames[deviceId] = nickname;
            _uids[deviceId] = uid ?? "uid-" + deviceId;
            if (onConnect != null)
                onConnect(deviceId);
        }

        // A phone leaves. Disconnecting a device that is not connected throws.
        public void Disconnect(int deviceId)
        {
            if (!_connected.Remove(deviceId))
                throw new InvalidOperationException("Device " + deviceId + " is not connected.");
            if (onDisconnect != null)
                onDisconnect(deviceId);
        }

        // A phone sends a message: json is parsed with JToken.Parse and handed to onMessage.
        public void Send(int deviceId, string json)
        {
            JToken data = JToken.Parse(json);
            if (onMessage != null)
                onMessage(deviceId, data);
        }

        // A device buys premium: it joins GetPremiumDeviceIds and onPremium is raised.
        public void SetPremium(int deviceId)
        {
            if (!_premium.Contains(deviceId))
                _premium.Add(deviceId);
            if (onPremium != null)
                onPremium(deviceId);
        }

        private void Record(int? deviceId, object data)
        {
            string json = data is JToken ? ((JToken)data).ToString(Formatting.None) : JsonConvert.SerializeObject(data);
            sentMessages.Add((deviceId, json));
            if (Sent != null)
                Sent(deviceId, data);
        }
    }
}
