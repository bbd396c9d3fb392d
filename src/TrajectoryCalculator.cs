using UnityEngine;

public static class TrajectoryCalculator
{
    /// <summary>
    /// The launch velocity that brings a body from startPosition to targetPosition in
    /// timeToTarget seconds under gravityBase.
    /// </summary>
    public static Vector3 HitTargetAtTime(Vector3 startPosition, Vector3 targetPosition, Vector3 gravityBase, float timeToTarget)
    {
        return (targetPosition - startPosition) / timeToTarget - gravityBase * timeToTarget / 2f;
    }
}
