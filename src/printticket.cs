/*
 * Sends text and raw command bytes to a network printer over TCP port 9100, reading the mode and
 * address from PlayerPrefs. The connected and connecting flags hold connection state, shared by
 * the blocking connect, by connectasync with its callback, and by disconnect. Callers connect,
 * send through one of the sendtoprinter overloads, then disconnect, as the test print does inside
 * try/finally. Only printermode 0 does any work; in other modes, connecting, sending and
 * disconnecting all do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using QRCoder;
using QRCoder.Unity;
using System;
using System.Net;
using System.Net.Sockets;

public class printticket : MonoBehaviour
{
    Socket clientSocket;

    bool connected;
    bool connecting;

    public GameObject testprintbutton;
    public GameObject resetprintbutton;

    /// <summary>
    /// Called when BeginConnect completes. It sets connected only if the socket reports Connected;
    /// otherwise it closes the socket.
    /// </summary>
    private void ConnectCallback(IAsyncResult ar)
    {
        connecting = false;
        try
        {
            // Retrieve the socket from the state object.
            Socket client = (Socket)ar.AsyncState;

            if (client != null && client.Connected)
            {
                connected = true;
                return;
            }
        }
        catch (Exception)
        {
            
        }
        clientSocket.Close();
    }

    public int connect()
    {
        // Returns 0 without reconnecting when already connected. An unset address defaults to an
        // empty string, which fails to parse and returns -1.
        if (!connected)
        {
            if (PlayerPrefs.GetInt("printermode", 0) == 0)
            {
                //network
                try
                {
                    clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    IPAddress ip = IPAddress.Parse(PlayerPrefs.GetString("printeripaddress", ""));
                    // Blocks the calling thread until the connection succeeds or throws.
                    clientSocket.Connect(ip, 9100);
                    connected = true;
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("CLIENT SOCKET exception : {0}", ex));
                    clientSocket.Close();
                    connected = false;
                    return -1;
                }
            }
        }
        return 0;
    }

    int connectasync()
    {
        if (!connected)
        {
            connecting = true;
            if (PlayerPrefs.GetInt("printermode", 0) == 0)
            {
                //network
                try
                {
                    clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    IPAddress ip = IPAddress.Parse(PlayerPrefs.GetString("printeripaddress", ""));
                    // Returns 0 at once; the outcome arrives later in ConnectCallback, which
                    // clears connecting.
                    clientSocket.BeginConnect(ip, 9100, new AsyncCallback(ConnectCallback), clientSocket);
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("CLIENT SOCKET exception : {0}", ex));
                    connected = false;
                    return -1;
                }
            }
        }
        return 0;
    }

    public void disconnect()
    {
        if (PlayerPrefs.GetInt("printermode", 0) == 0)
        {
            if (clientSocket != null)
            {
                clientSocket.Close();
            }
            // Clears the flag even when no socket exists, so the next connect opens a fresh
            // socket.
            connected = false;
        }


    }

    private void OnDestroy()
    {
        disconnect();
    }

    public void sendtoprinter(byte[] b)
    {
        if (PlayerPrefs.GetInt("printermode", 0) == 0)
        {
            // clientSocket is only assigned by connect or connectasync, so one of them must run
            // first.
            clientSocket.Send(b);
        }
    }

    public void sendtoprinter(string s)
    {
        // ASCII encoding replaces every character above 127 with '?'.
        byte[] d=System.Text.Encoding.ASCII.GetBytes(s);
        sendtoprinter(d);
    }

    public void sendtoprinter2(string text)
    {
        // Writes one byte per char. The listed accented letters map to fixed printer codes, so 'é'
        // becomes 130. Any other char keeps only its low 8 bits.
        byte[] data = new byte[text.Length];

        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == 'é')
                data[i] = 130;
            else if (text[i] == 'è')
                data[i] = 138;
            else if (text[i] == 'ê')
                data[i] = 136;
            else if (text[i] == 'à')
                data[i] = 133;
            else if (text[i] == 'ô')
                data[i] = 147;
            else if (text[i] == 'î')
                data[i] = 140;
            else if (text[i] == 'ç')
                data[i] = 135;
            else
                data[i] = (byte)text[i];
        }
        sendtoprinter(data);
    }


    public void onresetprint()
    {
        disconnect();
    }

    public void ontestprint()
    {
        // The return value is ignored; the connected flag decides whether anything is printed.
        connect();

        if (connected)
        {
            try
            {
                sendtoprinter("Test\n");
                // Passed as raw bytes, skipping the ASCII conversion.
                sendtoprinter(new byte[]{ 0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x45, 0x20, 0x20, 0x01, 0x01});
            }
            finally
            {
                // Closes the socket even if a send throws, so each test print opens its own
                // connection.
                disconnect();
            }
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame, so these button states override changes made elsewhere.
        testprintbutton.SetActive(true);
        if (resetprintbutton != null)
        {
            resetprintbutton.SetActive(false);
        }
    }
}
