/*
 * Asks for webcam permission when the object starts. Once the request finishes, it writes each
 * camera's name and whether it faces the front into debug3 and the log.
 */
using System.Collections;

using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;





public class requestwebcamaccess : MonoBehaviour
{
    WebCamDevice[] devices;

    public UnityEngine.UI.Text debug3;


    /// <summary>
    /// Start runs as a coroutine, so the permission check below waits until the user has answered
    /// the request.
    /// </summary>
    IEnumerator Start()
    {
        // Request permission to use the webcam
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            // This message reports granted permission, not cameras; the device list can still be
            // empty.
            debug3.text = "webcam found";
            Debug.Log("webcam found");

            // Get a list of all available webcams
            devices = WebCamTexture.devices;

            for (int i = 0; i < devices.Length; i++)
            {
                debug3.text += "name:";
                       Debug.Log("devices[cameraIndex].name: ");
                       debug3.text += devices[i].name;
                       Debug.Log(devices[i].name);
                       Debug.Log(devices[i].isFrontFacing);
                       debug3.text += " front:" + devices[i].isFrontFacing;
            }
        }
        else
        {
            // Reached when permission is denied, whatever cameras are attached.
            debug3.text = "no webcams found";
            Debug.Log("no webcams found");
        }
    }

}
