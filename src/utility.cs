using UnityEngine;

public class utility : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Moves focus to the next InputField in hierarchy order on a Tab press, wrapping from the last
    /// field to the first. GetKeyDown is true only in the frame of the press, so this must be
    /// called every frame.
    /// </summary>
    public static void managetab(GameObject container)
    {
        if (Input.GetKeyDown(KeyCode.Tab))    // utilisation du tab <-> next focus
        {
            var inputfields = container.GetComponentsInChildren<UnityEngine.UI.InputField>();
            for (int i = 0; i < inputfields.Length; i++)
            {
                if (inputfields[i].isFocused)
                {
                    if (i == inputfields.Length - 1)
                    {
                        inputfields[0].Select();
                    }
                    else
                    {
                        inputfields[i + 1].Select();
                    }
                }
            }
        }
    }
}
