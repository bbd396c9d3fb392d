/*
 * Lazily finds a SoundManager in the scene or instantiates one from the "Test" resource and keeps
 * it across scene loads; testMessage routes through that instance, which only logs the message.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager _instance;
    #region Singleton signature
    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(SoundManager)) as SoundManager;

                if (_instance == null)
                {
                    Debug.Log("try to create");
                    // The prefab must carry a SoundManager component, or _instance stays null.
                    var singleton = (GameObject)Instantiate(Resources.Load("Test"));
                    _instance = singleton.GetComponent<SoundManager>();

                    singleton.name = "(singleton) " + typeof(SoundManager);
                    DontDestroyOnLoad(singleton);
                }
            }
            return _instance;
        }
    }
    #endregion

    public static void testMessage(string msg)
    {
        Instance.PlayMusicInternal(msg);
    }

    void PlayMusicInternal(string msg)
    {
        Debug.Log(msg);
    }
}
