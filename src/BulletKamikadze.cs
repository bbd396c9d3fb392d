/*
 * One frame after enabling, this applies 10000 explosive damage to the CharacterStats found on the
 * root of its own hierarchy, so the shot hits its own owner.
 */
using System.Collections;
using UnityEngine;

public class BulletKamikadze : Bullet {
	protected override void FindComponents() {
		base.FindComponents();
		this.characterStats = transform.root.GetComponent<CharacterStats>();
		myTransform = GetComponent<Transform>();
	}

	void OnEnable() {
		StartCoroutine(Hit());
	}

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Hit() {
        yield return null;
        characterStats.TakeDamage(DamageType.Explosive, 10000, 1, transform.position, Vector3.zero, 0f, 0f, -777);
    }
}
