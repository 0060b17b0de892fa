// Stand-in for the engine's socket.io package (namespace SocketIO): SocketIOComponent connects through the NuGet
// SocketIOClient 3.0.6 and hands every received event to its handlers on the main thread, in Update;
// the connection closes in OnDestroy. Event payloads are parsed into JSONObject.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SocketIO
{
    public class JSONObject
    {
        public string str;
        Dictionary<string, JSONObject> fields = new Dictionary<string, JSONObject>();

        /// <summary>
        /// Only string and object tokens are kept here. A number, boolean, array or null gives an
        /// entry whose str is null and which has no fields, whereas the JSONObject library also
        /// holds numbers, booleans and lists.
        /// </summary>
        public JSONObject(JToken token)
        {
            if (token.Type == JTokenType.String)
                str = (string)token;
            else if (token.Type == JTokenType.Object)
                foreach (JProperty property in ((JObject)token).Properties())
                    fields[property.Name] = new JSONObject(property.Value);
        }

        public JSONObject GetField(string name)
        {
            JSONObject field;
            return fields.TryGetValue(name, out field) ? field : null;
        }
    }

    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;

        public SocketIOEvent(string name, JSONObject data)
        {
            this.name = name;
            this.data = data;
        }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        public string host;
        public int port;

        SocketIOClient.SocketIO socket;
        readonly ConcurrentQueue<SocketIOEvent> received = new ConcurrentQueue<SocketIOEvent>();
        readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();

        public void Connect()
        {
            socket = new SocketIOClient.SocketIO("http://" + host + ":" + port + "/");
            socket.OnAny((name, response) =>
            {
                JArray args = JArray.Parse(response.ToString());
                received.Enqueue(new SocketIOEvent(name, args.Count > 0 ? new JSONObject(args[0]) : null));
            });
            socket.OnError += (sender, error) => Debug.LogWarning("SocketIO error: " + error);
            socket.ConnectAsync().ContinueWith(task =>
            {
                if (task.IsFaulted)
                    Debug.LogWarning("SocketIO connect failed: " + task.Exception.GetBaseException().Message);
            });
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            List<Action<SocketIOEvent>> list;
            if (!handlers.TryGetValue(ev, out list))
                handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        void Update()
        {
            SocketIOEvent e;
            while (received.TryDequeue(out e))
            {
                List<Action<SocketIOEvent>> list;
                if (handlers.TryGetValue(e.name, out list))
                    foreach (Action<SocketIOEvent> handler in list.ToArray())
                        handler(e);
            }
        }

        void OnDestroy()
        {
            if (socket != null)
            {
                SocketIOClient.SocketIO closing = socket;
                socket = null;
                closing.DisconnectAsync().ContinueWith(task => closing.Dispose());
            }
        }
    }
}
