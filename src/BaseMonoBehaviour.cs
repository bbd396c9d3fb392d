using UnityEngine;
 
/// <summary>
/// Override these hooks and register with UpdateManagerAdvanced; only UpdateNormal is called, by
/// UpdateManagerAdvanced.
/// </summary>
public abstract class BaseMonoBehaviour : MonoBehaviour
{ 
    public virtual void UpdateNormal() { }
    public virtual void UpdateFixed() { }
    public virtual void UpdateLate() { } 
}
