/*
 * Calls UpdateNormal each frame on every registered BaseMonoBehaviour that still exists and is
 * active and enabled. Registrations live in an array that AddBehaviour grows by one slot per call
 * and RemoveBehaviour rebuilds without the removed entry. The instance is found in the scene or
 * created from the UpdateManager resource prefab, which must then carry an UpdateManagerAdvanced
 * component.
 */
using UnityEngine;

public class UpdateManagerAdvanced : MonoBehaviour
{
    private int behaviourCount;
    private BaseMonoBehaviour[] behaviours;

    private static BaseMonoBehaviour[] tempArray;
    private static UpdateManagerAdvanced _instance;


    // Update is called once per frame
    void Update()
    {
        if (behaviourCount > 0)
        {
            for (int i = 0; i < behaviours.Length; i++)
            {
                // Unity's null check also catches destroyed components, so entries destroyed
                // without RemoveBehaviour are skipped until the next removal compacts them out.
                if (behaviours[i] == null || !behaviours[i].isActiveAndEnabled)
                    continue;

                behaviours[i].UpdateNormal();
            }
        }
    }
     

    // Public
    public static void AddBehaviour(BaseMonoBehaviour behaviour)
    {
        if (instance.behaviours == null)
        {
            instance.behaviours = new BaseMonoBehaviour[1];
        }
        else
        {
            System.Array.Resize(ref instance.behaviours, instance.behaviours.Length + 1);
        }

        instance.behaviours[instance.behaviours.Length - 1] = behaviour;
        instance.behaviourCount = instance.behaviours.Length;
    }
     
    public static void RemoveBehaviour(BaseMonoBehaviour behaviour)
    {
        // Every entry equal to the argument is dropped, along with null and destroyed ones; [a, b,
        // a, destroyed] minus a leaves [b]. AddBehaviour must have run at least once first, since
        // the array's length is read.
        int currentIndex = 0;
        tempArray = new BaseMonoBehaviour[instance.behaviours.Length];

        for (int i = 0; i < instance.behaviours.Length; i++)
        {
            if (instance.behaviours[i] == null)
                continue;

            if (instance.behaviours[i] == behaviour)
                continue;

            tempArray[currentIndex] = instance.behaviours[i];
            currentIndex++;
        }

        instance.behaviours = new BaseMonoBehaviour[currentIndex];
        for (int i = 0; i < currentIndex; i++)
        {
            instance.behaviours[i] = tempArray[i];
        }

        instance.behaviourCount = instance.behaviours.Length;
    }

    
    public static UpdateManagerAdvanced instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(UpdateManagerAdvanced)) as UpdateManagerAdvanced;

                if (_instance == null)
                {
                    var singleton = (GameObject)Instantiate(Resources.Load("UpdateManager"));
                    _instance = singleton.GetComponent<UpdateManagerAdvanced>();

                    singleton.name = "(singleton) " + typeof(UpdateManager);
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }
}
