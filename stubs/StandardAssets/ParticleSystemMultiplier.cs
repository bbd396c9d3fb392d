// Replacement for the Standard Assets effects multiplier (not served): the scale an effect is played at.
using UnityEngine;

public class ParticleSystemMultiplier : MonoBehaviour
{
    public float multiplier = 1;
}
