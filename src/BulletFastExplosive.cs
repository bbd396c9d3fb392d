/*
 * This overrides the fast bullet's hit so that the ray triggers an explosion at the hit point
 * instead of direct damage. The base class still animates the visual bullet up to the hitDistance
 * set here.
 */
using UnityEngine;

public class BulletFastExplosive : BulletFast
{
	[Space(10)]
	public bool detonateOnlyWithUnhittable = false;
	public bool explosionLookUp = false;
      
        protected override void BulletFastHit()
      {
            // With detonateOnlyWithUnhittable, the ray tests layerMaskUnhittable instead of
            // layerMask.
            if (Physics.Raycast(myTransform.position, myTransform.forward, out rcHit, shootDistance, detonateOnlyWithUnhittable ? layerMaskUnhittable : layerMask))
            {
                  hitDistance = rcHit.distance;

                  // explosionLookUp gives an unrotated explosion. Otherwise the explosion faces
                  // along the surface normal.
                  Explode(rcHit.collider, rcHit.point, explosionLookUp ? Quaternion.identity : Quaternion.LookRotation(rcHit.normal));
            }
            else
            {
                  hitDistance = shootDistance;
            }
    }
}
