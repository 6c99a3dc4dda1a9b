/*
 * One row of the people list: it forwards delete, clone and edit actions for its stored position
 * `pos` to the owning `mainpeople`.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class userlistref : MonoBehaviour
{
    public TMP_Text firstname;
    public TMP_Text lastname;
    public TMP_Text infos;

    public int pos;

    public mainpeople mp;

    public void ondelete()
    {
        mp.delete(pos);
    }

    public void onclone()
    {
        mp.clone(pos);
    }

    public void onedit()
    {
        mp.edit(pos);
    }


    // Start is called before the first frame update
    void Start()
    {
    }


    void Update()
    {

    }

}
