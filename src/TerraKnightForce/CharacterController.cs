/*
 * An empty MonoBehaviour; inside this namespace its name takes precedence over Unity's
 * CharacterController.
 */
using UnityEngine;

namespace TerraKnightForce
{
    public class CharacterController : MonoBehaviour
    {
    }

}
