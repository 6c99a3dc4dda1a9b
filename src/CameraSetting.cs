/*
 * Asks the Android user for camera permission and reports the outcome through a task. A static
 * class cannot run coroutines, so a temporary MonoBehaviour helper is created to host the polling
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;
using System.Threading.Tasks;

public sealed class CameraSetting
{

    /// <summary>
    /// Exists only to host the permission coroutine. It survives scene loads, so a scene change
    /// does not cut the wait short.
    /// </summary>
    private sealed class  CameraPermissionHelper : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

    }

    /// <summary>
    /// Returns a task that completes with 1 once camera permission is granted. Other platforms
    /// ask for no permission here, so it completes with 1 at once.
    /// </summary>
    public static Task<int> RequestCameraPermissions()
    {
        var permissionTask = new TaskCompletionSource<int>();
        if (Application.platform == RuntimePlatform.Android)
        {
            CameraPermissionHelper requester = new GameObject("MediaDeviceQuery Permissions Helper").AddComponent<CameraPermissionHelper>();
            requester.StartCoroutine(ObtainCameraPermission(requester));
        }
        else
        {
            permissionTask.SetResult(1);
        }

        return permissionTask.Task;

        IEnumerator ObtainCameraPermission(CameraPermissionHelper requester)
        {
            const string permission = "android.permission.CAMERA";
            if (!Permission.HasUserAuthorizedPermission(permission))
            {
                Permission.RequestUserPermission(permission);
            }

            // Checks again every frame. While permission stays denied, the task stays pending and
            // the helper object stays alive.
            yield return new WaitUntil(() => Permission.HasUserAuthorizedPermission(permission));
            permissionTask.SetResult(1);
            // Removes the helper once the task completes, because DontDestroyOnLoad would
            // otherwise keep it for the app's lifetime.
            Object.Destroy(requester.gameObject);
        }
    }
}
