/*
 * Exercises pcloud's global write and read and logs the outcome. Each test attaches a success
 * handler and an error handler before the request, and whichever handler runs detaches both, so
 * one request logs once. A negative return from setglobal or getglobal is treated as a request
 * that did not start, and the handlers are removed at once.
 */
using UnityEngine;

public class testpcloud : MonoBehaviour
{
    public pcloud cloud;

    public void onwok(string s)
    {
        cloud.OnError -= onwerr;
        cloud.OnSuccess -= onwok;
        Debug.Log("onwok:" + s);
    }
    public void onwerr(string s)
    {
        cloud.OnError -= onwerr;
        cloud.OnSuccess -= onwok;
        Debug.LogError("onwerr:" + s);
    }
    public void onrok(string s)
    {
        cloud.OnError -= onrerr;
        cloud.OnSuccess -= onrok;
        Debug.Log("onrok:" + s);
    }
    public void onrerr(string s)
    {
        cloud.OnError -= onrerr;
        cloud.OnSuccess -= onrok;
        Debug.LogError("onrerr:" + s);
    }

    public void ontestwriteglobal()
    {

        cloud.OnError += onwerr;
        cloud.OnSuccess += onwok;
        if (cloud.setglobal("toto", "Abcd1234") < 0)
        {
            cloud.OnError -= onwerr;
            cloud.OnSuccess -= onwok;
        }

    }
    public void ontestreadglobal()
    {

        cloud.OnError += onrerr;
        cloud.OnSuccess += onrok;
        if (cloud.getglobal("toto") < 0)
        {
            cloud.OnError -= onrerr;
            cloud.OnSuccess -= onrok;
        }

    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
