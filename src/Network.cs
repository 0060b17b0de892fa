/*
 * Downloads the game config over Socket.IO. DownloadConfig adds a socket component, connects to
 * Host and Port, and waits for a "Config" event whose "config" field holds Base64-encoded UTF-8
 * JSON. The decoded Config is passed to the delegate, and then the socket component is destroyed,
 * so each call opens a one-shot connection.
 */
using SocketIO;
using UnityEngine;
using System.Text;
using System;

public class Network : MonoBehaviour
{
	[System.Serializable]
	public class Particle
	{
		public float z;
		public float sizeMin;
		public float sizeMax;
	}

	[System.Serializable]
	public class Level
	{
		public int score;
		public int obstacle;
	}

	public class Config
	{
		public float turnSpeed;
		public float moveSpeed;
		public Level[] levels;
		public Particle[] particles;
	}

	public delegate void ConfigDownloadDelegate (Config config);

	private static Network instance;

	public static Network Get
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<Network> ();
			}

			return instance;
		}
	}

	public string Host;
	public int Port;

	public void DownloadConfig (ConfigDownloadDelegate configDownloadDelegate)
	{
		// Each call adds a new component, so overlapping calls each get their own socket.
		SocketIOComponent socket = gameObject.AddComponent<SocketIOComponent> ();
		socket.host = Host;
		socket.port = Port;

		socket.Connect ();
		socket.On ("Config", (obj) =>
		{
			string configBase64 = obj.data.GetField ("config").str;
			string configJson = Encoding.UTF8.GetString (Convert.FromBase64String (configBase64));
			Config config = JsonUtility.FromJson<Config> (configJson);
			
			configDownloadDelegate (config);
			
			Destroy (socket);
		});
	}
}
