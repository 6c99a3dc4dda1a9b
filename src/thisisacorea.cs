using UnityEngine;

/// <summary>
/// Empty marker component.
/// </summary>
public class thisisacorea : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
