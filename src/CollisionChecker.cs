/*
 * Tracks whether any trigger collider overlaps this object by counting enters against exits. The
 * setter changes only the flag and leaves the count untouched.
 */
using UnityEngine;

public class CollisionChecker : MonoBehaviour {

    [SerializeField] private bool isInContact;
    private int contacts;
    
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
        contacts++;
        isInContact = true;
    }

    void OnTriggerExit(Collider other)
    {
        // The flag clears only when the last overlapping collider has left.
        contacts--;
        isInContact = contacts > 0;
    }
}
