/*
 * Spawns one object per SpawnEnemy call using its BarrelEnd and SpownPoint children: a flash
 * effect on every client, and the prefab itself only on the Photon master client, as a scene
 * object. The spawned NetworkAgent gets a fixed owner and team id, -777 for enemies and -999 for
 * bonuses.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject enemyPrefab;
    public GameObject flashPrefab;

    public SpawnObjType spawnObjType;
    public enum SpawnObjType
    {
        Enemy,
        Bonus
    }

    public float spownRate = 60f;
    public int startSpownResource = 0;

    private int playerId;
    private int teamId;

    private GameObject spawnedObject;
    private NetworkAgent na;

    private int spownResource;

    private Transform barrelEndTransform;
    private Transform spownPointTransform;

    private float angle;

    private int enemyPower;
    private int playersCount;
    private float enemyPowerIncreaseCoeff;
    

    // Use this for initialization
    void Start()
    {
        // Both children must exist; transform.Find returns null otherwise and the GetComponent
        // call throws.
        barrelEndTransform = transform.Find("BarrelEnd").GetComponent<Transform>();
        spownPointTransform = transform.Find("SpownPoint").GetComponent<Transform>();

        if(spawnObjType == SpawnObjType.Bonus)
        {
            playerId = -999;
            teamId = -999;
        }
        else
        {
            playerId = -777;
            teamId = -777;
        }
    }
	
    public GameObject getEnemyPrefab()
    {
        return enemyPrefab;
    }
	
    public void SpawnEnemy()
    {
        if (flashPrefab != null)
            flashPrefab.Spawn(barrelEndTransform.position, barrelEndTransform.rotation);
        
        if (PhotonNetwork.isMasterClient)
        {
            // Position comes from BarrelEnd and rotation from SpownPoint; the prefab is
            // instantiated by its name, so it must be loadable by Photon under that name.
            spawnedObject = PhotonNetwork.InstantiateSceneObject(enemyPrefab.name, barrelEndTransform.position, spownPointTransform.rotation, 0, null);

            na = spawnedObject.GetComponent<NetworkAgent>();
            if (na != null)
            {
                na.SetCharacter(playerId, teamId, 0);
            }
        }

        angle += 90;
        spownResource -= 1;
    }
    
    void OnEnable()
    {
        // The flash pool is set up on enable, before any SpawnEnemy call spawns from it.
        if (flashPrefab != null)
            flashPrefab.CreatePool(5);

        angle = transform.rotation.z;

        StopAllCoroutines();

        spownResource = startSpownResource;
    }
    void OnDisable()
    {
    }
}
