using UnityEngine;

/// <summary>
/// Spins the wait icon one degree clockwise per physics step, so speed follows the fixed timestep,
/// not the frame rate.
/// </summary>
public class rotatewaiticon : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void FixedUpdate()
    {
        transform.Rotate(new Vector3(0f, 0f, -1f));
    }
}
