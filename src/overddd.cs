/*
 * Each time it is enabled, moves the parent dropdown's list up by the selected index times item
 * height plus 10, so the list opens near the chosen option.
 */
using UnityEngine;
using UnityEngine.UI;

public class overddd : MonoBehaviour
{
    // Start is called before the first frame update

     bool pleaseinitddpos;
    void Start()
    {
        
    }
	void OnEnable() {
		pleaseinitddpos = true;
	}
    // Update is called once per frame
    void Update()
    {
        if (pleaseinitddpos) {
            if (transform.parent) {
                Dropdown dr = transform.parent.GetComponent<Dropdown>();
				if (dr) {
					int nitems = dr.options.Count;
					// Retries every frame until the dropdown holds at least five children, then
					// clears the flag.
					if (dr.transform.childCount >= 5) {
						pleaseinitddpos = false;
						RectTransform rthide = gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
						// Example: height 300 with 10 options gives 30; value 2 shifts up 80.
						float itemh = rthide.sizeDelta.y/nitems;
						float theydelta = dr.value * (itemh+10);
						rthide.position = new Vector2(rthide.position.x, rthide.position.y + theydelta);
					}
					
				}
			}
		}
    }
}
