/*
 * Bootstraps the shared services. It looks up the _app object and stores its network, game, sound,
 * input, prefab and telemetry components in static fields that other scripts reach through App. It
 * then keeps itself alive across scene loads and opens build scene 1. A missing object or
 * component only produces warnings, and while the game runs the Menu button quits the application.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class App : MonoBehaviour
{
    public static Guid clientGuid = new Guid();

    public static GdNetwork network;
    public static GdGame game;
    public static GdSfx sfx;
    public static GdInput input;
    public static GdPrefabManager prefabs;
    public static GdTelemetry telemetry;

    public static float pixelPerUnit = 16;

    void Awake()
    {
        var ga = safeFind("_app");
        
        network = SafeComponent<GdNetwork>(ga);
        sfx = SafeComponent<GdSfx>(ga);
        input = SafeComponent<GdInput>(ga);
        game = SafeComponent<GdGame>(ga);
        prefabs = SafeComponent<GdPrefabManager>(ga);
        telemetry = SafeComponent<GdTelemetry>(ga);

        // Without this, the scene change on the next line would unload the App object and end the
        // Menu quit check in Update.
        DontDestroyOnLoad(gameObject);
        SceneManager.LoadScene(1); // lobby scene
    }

    void Update()
    {
        if (input.GetButtonDown(Axis.Menu)) {
            Application.Quit();
        }
    }

    private static GameObject safeFind(string s)
    {
        var result = GameObject.Find(s);
        if (result == null) ComplainAbout("GameObject " + s + " not in _preload scene.");
        return result;
    }

    private static T SafeComponent<T>(GameObject g)
    {
        var result = g.GetComponent<T>();
        if (result == null) ComplainAbout("Component " + typeof(T) + " not in _preload scene.");
        return result;
    }

    private static void ComplainAbout(string offense)
    {
        Debug.LogWarning("Cannot proceed: " + offense);
        Debug.LogWarning("Make sure you launched from _preload scene.");
    }
}
