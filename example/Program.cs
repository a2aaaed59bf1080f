// The start: plays the engine's part for UserController, as a scene holding it would, and no more.
using System;
using System.IO;
using UnityEngine;
using IXROVAN;

if (args.Length > 0) Application.persistentDataPath = args[0];
Directory.CreateDirectory(Application.persistentDataPath);

// The engine makes the component (Awake loads the save, or makes the Guest), then starts it.
UserController controller = new GameObject("UserController").AddComponent<UserController>();
controller.SendMessage("Start");

// The app is paused, then closed.
controller.SendMessage("OnApplicationPause", true);
controller.SendMessage("OnDestroy");

Console.WriteLine(File.ReadAllText(Application.persistentDataPath + "/save_users_data.json"));
