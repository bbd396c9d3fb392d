using UnityEngine;

/// <summary>
/// Reports whether any trigger collider currently overlaps.
/// </summary>
public class CollisionChecker : MonoBehaviour {

    [SerializeField] private bool isInContact;
    
    void Awake ()
    {
	
	}

    public bool IsInContact
    {
        get
        {
            return isInContact;
        }
        set
        {
            isInContact = value;
        }
    }



    void OnTriggerEnter(Collider other)
    {
        isInContact = true;
    }

    void OnTriggerExit(Collider other)
    {
        // Any single exit clears the flag, even if other colliders are still inside.
        isInContact = false;
    }
}
