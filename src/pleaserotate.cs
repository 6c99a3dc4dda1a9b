using UnityEngine;

public class pleaserotate : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void FixedUpdate()
    {
        // Turns 0.1 degrees about Z on each physics step, so the speed follows the fixed timestep,
        // not the frame rate.
        this.transform.Rotate(new Vector3(0, 0, 0.1f));
    }
    void Update()
    {
    }
}
