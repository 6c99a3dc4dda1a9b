using UnityEngine;

public class dontdestroy : MonoBehaviour
{
    public GameObject _canvas;
    void Awake()
    {
        // Both the canvas and this object survive scene loads.
        DontDestroyOnLoad(_canvas);
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {

    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
