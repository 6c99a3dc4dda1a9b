/*
 * Zooms the UI of the listed canvases by changing each CanvasScaler's referenceResolution, from
 * buttons or a two-finger pinch, and keeps a copy of each size in thecanvasextent for
 * getcanvasxetents. zoomout and pinching in raise the values; zoomin and spreading lower them,
 * with width 400 as the bound. Any touch marks the device as a touch screen and hides the first
 * two children. Each change sets the static zoomchanged, which nothing here clears.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class thezoom : MonoBehaviour
{
    public static bool istouchscreen = false;
    public GameObject cache;
    int lasttouchcount = 0;
    /// <summary>
    /// Finger positions from the previous pinch frame; only two of the three slots are used.
    /// </summary>
    Vector2 [] touchzoompos = new Vector2[3];
    /// <summary>
    /// Set to 1 once a two-finger gesture has its start positions.
    /// </summary>
    int zoomtouchphase = 0;
    public Canvas[] thecanvas;
    public Vector2 [] thecanvasextent;

    /// <summary>
    /// Extents start from the inspector's reference resolutions, so thecanvas must be assigned
    /// before Start.
    /// </summary>
    void Start()
    {
        thecanvasextent = new Vector2[thecanvas.Length];
        for (int i = 0; i < thecanvas.Length; i++)
        {

            thecanvasextent[i] = new Vector2(thecanvas[i].GetComponent<CanvasScaler>().referenceResolution.x, thecanvas[i].GetComponent<CanvasScaler>().referenceResolution.y);

        }

    }

    public static bool zoomchanged;
    void Update()
    {
        int touchCount = Input.touchCount;
        if (touchCount>0)
        {
            istouchscreen = true;
            gameObject.transform.GetChild(0).gameObject.SetActive(false);
            gameObject.transform.GetChild(1).gameObject.SetActive(false);

        }
        if (touchCount == 2)
        {
            cache.SetActive(true);
            // Going from zero or one finger to two only records the start positions; scaling
            // begins on the next frame.
            if ((lasttouchcount == 0) || (lasttouchcount == 1))
            {
                zoomtouchphase = 1;
                touchzoompos[0] = Input.touches[0].position;
                touchzoompos[1] = Input.touches[1].position;
            }
            // The ratio is measured against the previous moved frame, so each frame applies its
            // own small step.
            if ((lasttouchcount == 2) && (zoomtouchphase == 1)
                        && (Input.touches[0].phase == TouchPhase.Moved)
                        && (Input.touches[1].phase == TouchPhase.Moved))
            {
                float dd1 = Mathf.Sqrt(Mathf.Pow(touchzoompos[1].x - touchzoompos[0].x, 2) + Mathf.Pow(touchzoompos[1].y - touchzoompos[0].y, 2));
                float dd2 = Mathf.Sqrt(Mathf.Pow(Input.touches[1].position.x - Input.touches[0].position.x, 2) + Mathf.Pow(Input.touches[1].position.y - Input.touches[0].position.y, 2));
                if (dd1 != 0)
                {
                    // ee is the pinch ratio; per moved frame, pinching in adds 100/ee, e.g. ee 0.5
                    // adds 200, and spreading subtracts ee*100 while width is over 400, down to 400.
                    float ee = dd2 / dd1;
                    if (ee < 1)
                    {
                        for (int i = 0; i < thecanvas.Length; i++)
                        {
                            Vector2 r = thecanvas[i].GetComponent<CanvasScaler>().referenceResolution;
                            r.x += 100 / ee;
                            r.y += 100 / ee;
                            thecanvasextent[i] = new Vector2(r.x, r.y);

                            thecanvas[i].GetComponent<CanvasScaler>().referenceResolution = r;
                            zoomchanged = true;

                        }
                    }
                    if (ee > 1)
                    {
                        for (int i = 0; i < thecanvas.Length; i++)
                        {
                            Vector2 r = thecanvas[i].GetComponent<CanvasScaler>().referenceResolution;
                            if (r.x > 400)
                            {
                                float d = Mathf.Min(ee * 100, r.x - 400);
                                r.x -= d;
                                r.y -= d;
                            }
                            thecanvasextent[i] = new Vector2(r.x, r.y);

                            thecanvas[i].GetComponent<CanvasScaler>().referenceResolution = r;
                            zoomchanged = true;
                        }
                    }


                }
                // Stores the current positions so the next ratio is relative to this frame.
                touchzoompos[0] = Input.touches[0].position;
                touchzoompos[1] = Input.touches[1].position;
            }

        }
        else
        {
            // Any touch count other than two resets the gesture and hides cache.
            zoomtouchphase = 0;
            cache.SetActive(false);

        }
        lasttouchcount = Input.touchCount;

    }
    /// <summary>
    /// Returns the tracked extent for a listed canvas, or 800x600 for a canvas not in the list.
    /// </summary>
    public Vector2 getcanvasxetents(Canvas cv)
    {
        for (int i=0;i< thecanvasextent.Length;i++)
        {
            if (thecanvas[i] == cv) return thecanvasextent[i];
        }
        return new Vector2(800,600);
    }

    /// <summary>
    /// Shrinks both axes by 100, and only while the width is above 400.
    /// </summary>
    public void zoomin() { 
        zoomchanged = true;
        for (int i = 0; i < thecanvas.Length; i++)
        {
            Vector2 r = thecanvas[i].GetComponent<CanvasScaler>().referenceResolution;
            if (r.x > 400)
            {
                r.x -= 100;
                r.y -= 100;
            }
            thecanvasextent[i] = new Vector2(r.x, r.y);

            thecanvas[i].GetComponent<CanvasScaler>().referenceResolution = r;
        }

    }
    /// <summary>
    /// Grows both axes by 100 with no upper limit, keeping thecanvasextent in step.
    /// </summary>
    public void zoomout()
    {
        zoomchanged = true;
        for (int i = 0; i < thecanvas.Length; i++)
        {
            Vector2 r = thecanvas[i].GetComponent<CanvasScaler>().referenceResolution;
            r.x += 100;
            r.y += 100;
            thecanvasextent[i] = new Vector2(r.x, r.y);

            thecanvas[i].GetComponent<CanvasScaler>().referenceResolution = r;
        }

    }

}
