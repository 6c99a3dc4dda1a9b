using UnityEngine;
using System;

public class RenderListenerUtility : MonoBehaviour
{
    //singleton
    public static RenderListenerUtility instance;

    public static event Action onQuit;
    public static event Action<bool> onPause;

    /// <summary>
    /// Creates the hosting GameObject on first use of the type, so no scene setup is needed. It is
    /// kept across scene loads, as it is made only once.
    /// </summary>
    static RenderListenerUtility()
    {
        instance = new GameObject("RenderUtility").AddComponent<RenderListenerUtility>();
        DontDestroyOnLoad(instance.gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// true means the app was paused, false that it resumed.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        onPause?.Invoke(paused);
    }

    private void OnApplicationQuit()
    {
        onQuit?.Invoke();
    }

}
