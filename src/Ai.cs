/*
 * Runs an AI-controlled character with two coroutines that share state: a think loop that picks
 * targets and navmesh destinations, and a per-frame aim loop that turns the weapon platform and
 * fires. Under local control, ThinkCoroutine alternates SetTargetPosition and LookForNewTarget
 * (which starts FindNewTarget), pausing between steps for a time scaled by target distance.
 * AimCooldown calls GetFuturePosition to predict where the target will be, turns the platform with
 * RotateWpToTargetPos, and writes the angles, look-at id and aim offset to NetworkAgent. When
 * another peer controls the unit, AimCooldown reads those same values back and replays them.
 * Startup order matters: Awake caches components, OnEnable resets speeds and starts
 * FindNetworkAgent, and FindNetworkAgent waits two frames before it decides on control and starts
 * both loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TerraKnightForce;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Every behaviour in this class runs from coroutines started by OnEnable, FindNetworkAgent and
/// CheckLocalControl; no per-frame Unity callback is declared here.
/// </summary>
public class Ai : TerraKnightForce.CharacterController
{
    public bool isFlyer;
    [SerializeField]
    private bool protector;
    /// <summary>
    /// Enables the extra pass in FindNewTarget that raycasts candidates in turn and takes the first
    /// one visible, instead of keeping the nearest.
    /// </summary>
    public bool advancedAi;
    /// <summary>
    /// When true, ThinkCoroutine skips the first SetTargetPosition of each cycle. SetTargetPosition
    /// then keeps the unit circling a visible target instead of stopping near it.
    /// </summary>
    public bool alwaysMove;
    public bool rotateOnlyHorizontal;
    /// <summary>
    /// Switches FindNewTarget to same-team, injured characters, scored by health and distance.
    /// </summary>
    public bool healer;

    /// <summary>
    /// For healers FindNewTarget overwrites this on every scan, with shootRadius when guarding and
    /// 25 otherwise.
    /// </summary>
    public float scanRadius;
    public float shootRadius;
    /// <summary>
    /// A value of 0 is replaced by shootRadius in OnEnable. The agent stops once the target is
    /// visible and closer than 80% of this value.
    /// </summary>
    public float stopRadius;
    /// <summary>
    /// When greater than 0 and the target is closer than this, SetTargetPosition sends the unit
    /// away from the target.
    /// </summary>
    public float minRadius;
    /// <summary>
    /// Scales the random sideways turn of movement offsets: ±30° when orbiting or retreating, ±135°
    /// when closing in.
    /// </summary>
    public float fireAvoidCoeff = 1;
    /// <summary>
    /// Below 1, each aim axis gets a random offset in ±(1 − accuracy) times the distance. For
    /// example, 0.8 at 30 units allows up to 6 units per axis.
    /// </summary>
    public float accuracy = 1;

    public float rotationSpeed;
    public bool autoWeaponChange;
    /// <summary>
    /// Divisor for turn time in the single-pivot branch of RotateWpToTargetPos. AutoWeaponChange
    /// sets it to the far or close speed.
    /// </summary>
    float rotationSpeedCorrect;
    float rotationSpeedFar;
    float rotationSpeedClose;
    /// <summary>
    /// Capped at 25 in OnEnable, which keeps idle turning gentle.
    /// </summary>
    float rotationSpeedNoTarget;

    /// <summary>
    /// Upper bound of the random hover height that ThinkCoroutine chooses for flyers each cycle.
    /// </summary>
    public float flyerMaxHeightOffset = 3;
    /// <summary>
    /// Base length of each of the two pauses in a think cycle.
    /// </summary>
    public float thinkCooldownTime = 0.3f;
    /// <summary>
    /// The weapon fires only while the platform is within this many degrees of the aim rotation.
    /// </summary>
    public float angelToShoot = 15;

    [SerializeField]
    int activeVeaponNum;

    int lastActiveVeaponNum;
    [SerializeField]
    int lookAtActorId = -1;
    int lookAtActorIdFrameAgo;
    /// <summary>
    /// Stays true until FindNetworkAgent or CheckLocalControl reads NetworkAgent.
    /// </summary>
    bool localControl = true;
    /// <summary>
    /// Holds the same list object as CharacterStats.searhableCharacters, so characters added or
    /// removed elsewhere show up here without a copy.
    /// </summary>
    List<SearchableCharacter> searchableCharacters = new List<SearchableCharacter>();
    /// <summary>
    /// Candidates within scan range from the last non-healer scan. The list is cleared and refilled
    /// on each scan.
    /// </summary>
    List<SearchableCharacter> searchableCharactersSort = new List<SearchableCharacter>();

    /// <summary>
    /// Positions from the previous frame. GetFuturePosition uses them to get this unit's motion and
    /// the target's velocity.
    /// </summary>
    Vector3 targetOneFrameAgoPosition = Vector3.zero;
    Vector3 myOneFrameAgoPosition = Vector3.zero;

    float originalMovingSpeed;
    float regularMovingSpeed;
    float myMaxSpeed;
    float accuracyCoeff;
    float heightOffset;
    float targetHeightOffset;

    float targetDistance;
    float distanceToTarget;
    float x, y;
    float distanceToTargetFrameAgo;
    float walkTimeToTarget;
    float shellTimeToTarget;
    float rs;
    float randomRot;
    float angleToTarget;
    float timeToComplete;
    float donePercentage;
    float distance;
    float shellSpeed;
    float distanceToPlane;

    int myTeamId;
    int myPlayerId;

    /// <summary>
    /// Counts think cycles since the last rescan while a target is held. LookForNewTarget compares
    /// it with maxFindNewTargetIterations.
    /// </summary>
    int findNewTagretIterations;
    int maxFindNewTargetIterations;

    UnityEngine.AI.NavMeshAgent navMeshAgent;
    RaycastHit hit;
    Quaternion rotationToTarget;
    Vector3 targetSpeed;
    Vector3 targetPositionCorrected = Vector3.zero;
    Vector3 targetPositionCorrectedWalk = Vector3.zero;
    Vector3 rotationToTargetV3;
    Vector3 directionToTarget;
    Vector3 virtualLookAt;
    Vector3 randomPos;
    Vector3 tp;
    Vector3 accuracyCoefficient;
    Vector3 myPosition;
    Vector3 myMovingDirection;
    Transform factLookAt;
    Transform targetTransform;
    Transform target;
    Transform protectableObjectTransform;
    Transform myTransform;
    Transform weaponPlatformBase;
    Transform weaponPlatformHorizontal;
    Transform weaponPlatformVertical;
    Transform eyePoint;
    SearchableCharacter searchableCharacter;
    SearchableCharacter targetSearchabelCharacter;
    Bounds targetBounds;
    NetworkAgent networkAgent;
    WeaponManager weaponManager;
    Coroutine thinkCoroutine;
    bool shooting;
    bool activeShootingState;
    bool slownedDown;
    bool canSeeTarget;
    bool calculateDirection;
    /// <summary>
    /// Only colliders on these layers can stop the sight ray in CanSeeTarget; colliders on other
    /// layers are ignored.
    /// </summary>
    int layerMask = 1 | 1 << 8 | 1 << 9 | 1 << 19 | 1 << 25;
    bool thinkCooldownCorRunning;
    Vector3 planePoint;
    Vector3 v3;
    /// <summary>
    /// True when a separate vertical pivot exists. Yaw and pitch are then driven on two transforms
    /// instead of one.
    /// </summary>
    bool weaponPlatformSplitRotation;
    float weaponPlatformVerticalAngle;
    float weaponPlatformHorizontalAngle;
    Quaternion weaponPlatformRotation;
    Quaternion qWPhorizontal;
    Quaternion qWPVertical;
    /// <summary>
    /// Rest rotation of the vertical pivot, captured in OnEnable. Pitch targets more than 45° from
    /// it are not applied.
    /// </summary>
    Quaternion qWPVerticalStart;
    /// <summary>
    /// Flyers copy the navmesh agent's position each frame and add heightOffset on top.
    /// </summary>
    Vector3 lastNmaPos;
    DroneFormationHelper dph;
    Transform nmaToFollow;
    ComponentFinder cf;
    float speedCoeff;

    public float MaxSpeed
    {
        get
        {
            return myMaxSpeed;
        }
    }

    public bool Protector
    {
        get
        {
            return protector;
        }

        set
        {
            protector = value;
        }
    }

    public Vector3 TargetPositionCorrected
    {
        get { return targetPositionCorrected; }
    }

    /// <summary>
    /// Uses regularMovingSpeed as the base, so a later call with false restores it exactly. For
    /// example, regular speed 10 gives 6 while slowed.
    /// </summary>
    public void SlowDown(bool slowDown)
    {
        if (slowDown) myMaxSpeed = regularMovingSpeed * 0.6f;
        else myMaxSpeed = regularMovingSpeed;

        if (navMeshAgent != null) navMeshAgent.speed = myMaxSpeed;
    }

    /// <summary>
    /// Changes the base speed itself, to half of originalMovingSpeed: 8 becomes 4, for example. The
    /// slownedDown guard makes repeated calls with the same value do nothing, so a SlowDown already
    /// applied is not overwritten each cycle.
    /// </summary>
    void SlowDownProtector(bool slowDown)
    {
        if (slownedDown == slowDown) return;

        if (slowDown)
        {
            myMaxSpeed = originalMovingSpeed * 0.5f;
            slownedDown = true;
        }
        else
        {
            myMaxSpeed = originalMovingSpeed;
            slownedDown = false;
        }

        regularMovingSpeed = myMaxSpeed;

        if (navMeshAgent != null) navMeshAgent.speed = myMaxSpeed;
    }

    void Awake()
    {
        FindComponents();
    }


    /// <summary>
    /// Only the local owner of this drone can switch modes. Switching on only sets the flag;
    /// LookForNewTarget finds the formation point on a later think cycle.
    /// </summary>
    public void SetDroneMode(bool defenciveMode)
    {
        if (!localControl) return;
        if (networkAgent.PlayerId != PlayerSpawner.PlayerId) return;

        if (protector == defenciveMode) return;

        if (defenciveMode)
        {
            protector = true;
        }
        else
        {
            protector = false;
            protectableObjectTransform = null;
            // Leaving defence mode restores the speed that a protector without an owner loses.
            SlowDownProtector(false);
        }

    }

    /// <summary>
    /// Reacts only when NetworkAgent.LocalControl differs from the cached flag. Taking control
    /// moves the unit onto the navmesh, restarts the think loop and reapplies the drone mode.
    /// Giving it up stops thinking, pathing and firing, so only the remote copy's replay in
    /// AimCooldown moves the platform.
    /// </summary>
    public void CheckLocalControl()
    {
        if (localControl == networkAgent.LocalControl) return;

        localControl = networkAgent.LocalControl;

        if (localControl)
        {
            if (navMeshAgent != null)
            {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(myTransform.position, out hit, 200, NavMesh.AllAreas))
                {
                    // SamplePosition returns a point on the navmesh surface; adding baseOffset
                    // keeps the body at the agent's usual height above it.
                    Vector3 newPos = new Vector3(hit.position.x, hit.position.y + navMeshAgent.baseOffset, hit.position.z);
                    myTransform.position = newPos;
                }
                else
                {
                    Debug.LogError("Could not find position on NavMesh!");
                }
                // Turning the agent off and on makes it start again from the transform's new
                // position.
                navMeshAgent.enabled = false;
                navMeshAgent.enabled = true;
            }

            // Starts a new loop when none is running or no handle is stored, so two think loops do
            // not run at once.
            if (!thinkCooldownCorRunning || thinkCoroutine == null) thinkCoroutine = StartCoroutine(ThinkCoroutine());

            SetDroneMode(DroneModeControl.DefenceMode);
        }
        else
        {
            if (thinkCooldownCorRunning)
            {
                thinkCooldownCorRunning = false;
                StopCoroutine(thinkCoroutine);
            }

            if (navMeshAgent != null) navMeshAgent.enabled = false;

            targetTransform = null;
            lookAtActorIdFrameAgo = -1;
            protectableObjectTransform = null;

            StartFire(false);
        }
    }


    /// <summary>
    /// Each cycle pauses twice for maxCdTime. For example, with thinkCooldownTime 0.3 and a last
    /// scan distance of 45, each pause is 0.6 s, so a cycle takes about 1.2 s. Without a target
    /// each pause is a random 0.45–0.75 s.
    /// </summary>
    IEnumerator ThinkCoroutine()
    {
        thinkCooldownCorRunning = true;

        float maxCdTime = 0;
        float curCdTime = 0;
        while (true)
        {
            // Yields first, so the first decision happens one frame after the loop starts.
            yield return null;

            if (targetTransform != null)
            {
                distance = Vector3.Distance(targetTransform.position, myTransform.position);

                // canSeeTarget is refreshed only here, so the fire decision in AimCooldown can use
                // a value up to one cycle old.
                if (targetSearchabelCharacter != null) canSeeTarget = CanSeeTarget(targetSearchabelCharacter.scTransform, targetSearchabelCharacter.visCheckTransform);

                // targetDistance is the priority-scaled distance from the last non-healer scan,
                // not the distance measured just above.
                if (targetDistance > 40) maxCdTime = thinkCooldownTime * 2;
                else if (targetDistance >= 30) maxCdTime = thinkCooldownTime * 1.5f;
                else maxCdTime = thinkCooldownTime;
            }
            else maxCdTime = thinkCooldownTime * UnityEngine.Random.Range(1.5f, 2.5f);

            if (!alwaysMove) SetTargetPosition();

            curCdTime = 0;
            while (curCdTime < maxCdTime)
            {
                yield return null;
                curCdTime += Time.deltaTime;
            }

            LookForNewTarget();
            SetTargetPosition();

            curCdTime = 0;
            while (curCdTime < maxCdTime)
            {
                yield return null;
                curCdTime += Time.deltaTime;
            }

            // The new height is reached gradually, because AimCooldown lerps heightOffset toward
            // it at half the frame time.
            targetHeightOffset = UnityEngine.Random.Range(0, flyerMaxHeightOffset);
        }
    }

    /// <summary>
    /// With no target, a scan starts on every call. With a target, the counter must pass
    /// maxFindNewTargetIterations first; with a limit of 3, a held target is re-checked about every
    /// fourth cycle.
    /// </summary>
    void LookForNewTarget()
    {
        if (targetTransform == null)
        {
            findNewTargetCoroutine = StartCoroutine(FindNewTarget());
            findNewTagretIterations = 0;
        }
        else
        {
            if (findNewTagretIterations > maxFindNewTargetIterations)
            {
                findNewTargetCoroutine = StartCoroutine(FindNewTarget());
                findNewTagretIterations = 0;
            }

            findNewTagretIterations++;
        }

        // A protector without a protectee is slowed and searches again each cycle. Once it has a
        // protectee, its full speed is restored.
        if (protector)
        {
            if (protectableObjectTransform == null)
            {
                SlowDownProtector(true);
                protectableObjectTransform = FindProtectableTarget();
            }
            else SlowDownProtector(false);
        }
    }

    public bool CalculateDirection
    {
        get
        {
            return calculateDirection;
        }
    }

    /// <summary>
    /// Must run once per frame, because both velocities are the change in position over one frame.
    /// Even with no target it updates this unit's own motion, which idle aiming uses.
    /// </summary>
    void GetFuturePosition()
    {
        myPosition = myTransform.position;

        myMovingDirection = myPosition - myOneFrameAgoPosition;
        myOneFrameAgoPosition = myPosition;

        if (targetTransform == null) return;

        distanceToTargetFrameAgo = distanceToTarget;

        targetSpeed = (targetTransform.position - targetOneFrameAgoPosition) / Time.deltaTime;
        targetOneFrameAgoPosition = targetTransform.position;

        // Subtracting half the target's bounds depth measures roughly to its near face instead of
        // its centre.
        distanceToTarget = Vector3.Distance(targetTransform.position, myTransform.position) - targetBounds.size.z / 2;

        if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, distanceToTarget);

        targetPositionCorrected = targetTransform.position;

        if (calculateDirection)
        {
            // A shellSpeed of 0 aims straight at aimAtTransform with no lead.
            if (shellSpeed == 0) targetPositionCorrected = targetSearchabelCharacter.aimAtTransform.position;
            else
            {
                // The lead time is distance over shell speed, scaled by the cube of how much the
                // distance grew since last frame. For example, 20 units at shell speed 40 gives
                // 0.5 s, so a target moving at 4 units/s is aimed 2 units ahead. If the distance
                // grew from 20 to 22, the time is multiplied by about 1.33.
                shellTimeToTarget = (distanceToTarget * Mathf.Pow((distanceToTarget / distanceToTargetFrameAgo), 3)) / shellSpeed;
                targetPositionCorrected = targetTransform.position + targetSpeed * shellTimeToTarget;
                // Height is kept at the target's current y, so vertical motion is not led.
                targetPositionCorrected.y = targetTransform.position.y;
            }
            if (accuracy < 1) targetPositionCorrected += distanceToTarget * accuracyCoefficient;
        }

        walkTimeToTarget = distanceToTarget / myMaxSpeed;
        // The walking destination leads by half the target's travel. For example, 30 units away at
        // speed 6 is 5 s; a target at 2 units/s moves the point 5 units ahead.
        targetPositionCorrectedWalk = targetTransform.position + 0.5f * targetSpeed * walkTimeToTarget;
        targetPositionCorrectedWalk.y = targetTransform.position.y;
    }

    /// <summary>
    /// Per-frame loop for flyer height, weapon aim and network sync. It waits two frames, then
    /// aligns the platform with the body before the first aim.
    /// </summary>
    IEnumerator AimCooldown()
    {
        yield return null;
        yield return null;

        weaponPlatformHorizontal.rotation = myTransform.rotation;
        while (true)
        {
            yield return null;

            if (isFlyer)
            {
                heightOffset = Mathf.Lerp(heightOffset, targetHeightOffset, Time.deltaTime * 0.5f);
                // The agent's position is written back after the body moves. If the agent is a
                // child of the body, this keeps it from being lifted along with it.
                lastNmaPos = nmaToFollow.position;
                myTransform.position = lastNmaPos + new Vector3(0, heightOffset, 0);
                nmaToFollow.position = lastNmaPos;
            }

            // Called every frame for both local and remote copies, before any aim decision.
            weaponManager.CheckFactFireStatus();

            if (!localControl)
            {
                lookAtActorId = networkAgent.LookAtTargetId;

                // With no look-at target, the remote copy copies the owner's platform angles. The
                // factor of 50 or 100 makes it catch up almost at once.
                if (lookAtActorId == -1)
                {
                    weaponPlatformHorizontalAngle = networkAgent.WeaponPlatformHorizontallRotation;
                    weaponPlatformVerticalAngle = networkAgent.WeaponPlatformVerticalRotation;

                    if (weaponPlatformSplitRotation)
                    {
                        weaponPlatformHorizontal.localRotation = Quaternion.Lerp(weaponPlatformHorizontal.localRotation,
                            Quaternion.Euler(0, weaponPlatformHorizontalAngle, 0), Time.deltaTime * 50);
                        weaponPlatformVertical.localRotation = Quaternion.Lerp(weaponPlatformVertical.localRotation,
                            Quaternion.Euler(weaponPlatformVerticalAngle, 0, 0), Time.deltaTime * 50);
                    }
                    else
                    {
                        weaponPlatformRotation = Quaternion.Euler(new Vector3(weaponPlatformVerticalAngle, weaponPlatformHorizontalAngle, 0));
                        weaponPlatformHorizontal.localRotation = Quaternion.Lerp(weaponPlatformHorizontal.localRotation, weaponPlatformRotation, Time.deltaTime * 100);
                    }

                    if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, 50);
                }
                else
                {
                    // The id is resolved to a transform only when it changes, which avoids a list
                    // search every frame.
                    if (lookAtActorId != lookAtActorIdFrameAgo)
                    {
                        targetTransform = null;
                        for (int i = 0; i < searchableCharacters.Count; i++)
                        {
                            searchableCharacter = searchableCharacters[i];
                            if (searchableCharacter.characterId == lookAtActorId)
                            {
                                targetTransform = searchableCharacter.scTransform;
                                break;
                            }
                        }
                        lookAtActorIdFrameAgo = lookAtActorId;
                    }

                    if (targetTransform != null)
                    {
                        // Subtracting the owner's compensation vector points the remote barrel
                        // where the owner's barrel points, not at the target's centre.
                        virtualLookAt = targetTransform.position - networkAgent.LookAtTargetIdCompensationV3;

                        RotateWpToTargetPos(virtualLookAt);

                        if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, Vector3.Distance(weaponPlatformHorizontal.position, virtualLookAt));
                    }
                    else
                    {
                        if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, 50);
                    }
                }

                activeVeaponNum = networkAgent.ActiveVeaponNum;

                if (lastActiveVeaponNum != activeVeaponNum)
                {
                    WeaponChange(activeVeaponNum);
                    lastActiveVeaponNum = activeVeaponNum;
                }
            }
            else
            {
                GetFuturePosition();

                // Engages only when a target exists, is within shootRadius and was seen on the
                // last think cycle. Otherwise the platform idles and firing stops.
                if (targetTransform != null && distanceToTarget <= shootRadius && canSeeTarget)
                {
                    calculateDirection = true;

                    AutoWeaponChange();

                    virtualLookAt = Vector3.zero;

                    RotateWpToTargetPos(targetPositionCorrected);

                    // Projects a point along the barrel out to the target's distance. The offset
                    // from the target sent to the network lets remote copies reproduce the same
                    // miss or lead.
                    if (weaponPlatformSplitRotation) virtualLookAt = weaponPlatformVertical.position + (targetTransform.position - weaponPlatformVertical.position).magnitude * weaponPlatformVertical.forward;
                    else virtualLookAt = weaponPlatformHorizontal.position + (targetTransform.position - weaponPlatformHorizontal.position).magnitude * weaponPlatformHorizontal.forward;

                    // angleToTarget was set by RotateWpToTargetPos just above, before the platform
                    // turned this frame.
                    if (Mathf.Abs(angleToTarget) < angelToShoot) StartFire(true);
                    else StartFire(false);

                    // lookAtActorId here is the id FindNewTarget picked for the current target.
                    SetTargetId(lookAtActorId);
                    networkAgent.LookAtTargetIdCompensationV3 = (targetTransform.position - virtualLookAt);
                }
                else
                {
                    calculateDirection = false;

                    StartFire(false);
                    ResetTargetId();

                    if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, 50);

                    // When idle, the platform faces the unit's motion, or the protectee's forward
                    // when guarding.
                    if (protectableObjectTransform == null)
                    {
                        // A zero motion vector is replaced by the platform's own forward, because
                        // LookRotation and normalizing need a non-zero direction.
                        if (myMovingDirection == Vector3.zero) myMovingDirection = weaponPlatformHorizontal.forward;
                        targetPositionCorrected = weaponPlatformHorizontal.position + myMovingDirection.normalized;
                    }
                    else targetPositionCorrected = weaponPlatformHorizontal.position + protectableObjectTransform.forward;

                    if (weaponPlatformSplitRotation)
                    {
                        // Projects the idle aim point onto the plane of the platform base, so the
                        // yaw rotation stays in that plane.
                        distanceToPlane = Vector3.Dot(weaponPlatformBase.up, targetPositionCorrected - weaponPlatformHorizontal.position);
                        planePoint = targetPositionCorrected - weaponPlatformBase.up * distanceToPlane;

                        qWPhorizontal = Quaternion.LookRotation(planePoint - weaponPlatformHorizontal.position, weaponPlatformBase.up);

                        v3 = new Vector3(0, distanceToPlane, (planePoint - weaponPlatformVertical.position).magnitude);

                        weaponPlatformHorizontal.rotation = Quaternion.RotateTowards(weaponPlatformHorizontal.rotation,
                            qWPhorizontal,
                            rotationSpeed * Time.deltaTime);
                        // The vertical pivot eases back to level while idle.
                        weaponPlatformVertical.localRotation = Quaternion.Lerp(weaponPlatformVertical.localRotation, Quaternion.identity, Time.deltaTime * 5);
                    }
                    else if (protectableObjectTransform == null)
                    {
                        if (rotateOnlyHorizontal)
                        {
                            myMovingDirection.y = 0;
                            qWPhorizontal = Quaternion.LookRotation(myMovingDirection, weaponPlatformHorizontal.up);
                            weaponPlatformHorizontal.rotation = Quaternion.RotateTowards(weaponPlatformHorizontal.rotation, qWPhorizontal, Time.deltaTime * rotationSpeed);
                        }
                        else
                        {
                            weaponPlatformHorizontal.forward = Vector3.Lerp(weaponPlatformHorizontal.forward, myMovingDirection.normalized, Time.deltaTime * rotationSpeedNoTarget * 0.1f);
                        }
                    }
                    else
                    {
                        weaponPlatformHorizontal.rotation = Quaternion.Slerp(weaponPlatformHorizontal.rotation, protectableObjectTransform.rotation, Time.deltaTime * 5);
                    }
                }

                if (networkAgent != null)
                {
                    if (weaponPlatformSplitRotation)
                    {
                        networkAgent.WeaponPlatformVerticalRotation = weaponPlatformVertical.localEulerAngles.x;
                        networkAgent.WeaponPlatformHorizontallRotation = weaponPlatformHorizontal.localEulerAngles.y;
                    }
                    else
                    {
                        networkAgent.WeaponPlatformVerticalRotation = weaponPlatformHorizontal.localEulerAngles.x;
                        networkAgent.WeaponPlatformHorizontallRotation = weaponPlatformHorizontal.localEulerAngles.y;
                    }

                    // Without a target, factLookAt's local position is sent in place of the
                    // compensation vector set above.
                    if (factLookAt != null && !calculateDirection) networkAgent.LookAtTargetIdCompensationV3 = factLookAt.localPosition;
                }
            }
        }
    }

    /// <summary>
    /// speedCoeff is 50 for remote copies so they snap to the owner's aim. With a split platform,
    /// yaw turns within the base plane and pitch comes from LookRotation of (0, height, horizontal
    /// distance). For example, a height of 3 over a distance of 4 tilts the barrel about 37°
    /// upward. Pitch is applied only within 45° of the rest rotation.
    /// </summary>
    void RotateWpToTargetPos(Vector3 _targetCoordinates)
    {
        speedCoeff = localControl ? 1 : 50;

        if (weaponPlatformSplitRotation)
        {
            directionToTarget = (_targetCoordinates - weaponPlatformVertical.position).normalized;
            rotationToTarget = Quaternion.LookRotation(directionToTarget, weaponPlatformVertical.up);
            // Measured before either pivot turns, so the fire check uses the error from the start
            // of the frame.
            angleToTarget = Quaternion.Angle(weaponPlatformVertical.rotation, rotationToTarget);

            distanceToPlane = Vector3.Dot(weaponPlatformBase.up, _targetCoordinates - weaponPlatformHorizontal.position);
            planePoint = _targetCoordinates - weaponPlatformBase.up * distanceToPlane;

            qWPhorizontal = Quaternion.LookRotation(planePoint - weaponPlatformHorizontal.position, weaponPlatformBase.up);
            v3 = new Vector3(0, distanceToPlane, (planePoint - weaponPlatformVertical.position).magnitude);
            qWPVertical = Quaternion.LookRotation(v3);


            weaponPlatformHorizontal.rotation = Quaternion.RotateTowards(weaponPlatformHorizontal.rotation,
                qWPhorizontal,
                rotationSpeed * Time.deltaTime * speedCoeff);
            if (Quaternion.Angle(qWPVerticalStart, qWPVertical) <= 45)
            {
                weaponPlatformVertical.localRotation = Quaternion.RotateTowards(weaponPlatformVertical.localRotation,
                    qWPVertical,
                    rotationSpeed * Time.deltaTime * speedCoeff);
            }
        }
        else
        {
            if (rotateOnlyHorizontal)
            {
                // Levelling the target point leaves only yaw for the single pivot.
                _targetCoordinates.y = weaponPlatformHorizontal.position.y;
            }

            directionToTarget = _targetCoordinates - weaponPlatformHorizontal.position;
            rotationToTarget = Quaternion.LookRotation(directionToTarget);
            angleToTarget = Quaternion.Angle(weaponPlatformHorizontal.rotation, rotationToTarget);

            // Turn time grows as angle^0.7, so larger errors turn faster in degrees per second.
            // For example, 64° at rotationSpeedCorrect 30 takes about 0.61 s, which is about 2.6%
            // of the remaining turn per 16 ms frame.
            timeToComplete = Mathf.Pow(angleToTarget, 0.7f) / (rotationSpeedCorrect * speedCoeff);
            // At a zero angle, timeToComplete is 0 and the division gives infinity; Min clamps the
            // fraction to 1.
            donePercentage = Mathf.Min(1, Time.deltaTime / timeToComplete);
            weaponPlatformHorizontal.rotation = Quaternion.Slerp(weaponPlatformHorizontal.rotation, rotationToTarget, donePercentage);
        }
    }

    /// <summary>
    /// Targets closer than a third of shootRadius get the secondary weapon and double turn speed;
    /// 10 units when shootRadius is 30, for example. Farther targets get the primary weapon and
    /// normal speed.
    /// </summary>
    void AutoWeaponChange()
    {
        if (!autoWeaponChange) return;

        if (distanceToTarget < shootRadius / 3)
        {
            rotationSpeedCorrect = rotationSpeedClose;

            if (activeVeaponNum != weaponManager.secondaryWeaponNum)
            {
                WeaponChange(weaponManager.secondaryWeaponNum);
            }

            // Reads back the weapon number from NetworkAgent after the possible switch.
            activeVeaponNum = networkAgent.ActiveVeaponNum;
        }
        else
        {
            rotationSpeedCorrect = rotationSpeedFar;

            if (activeVeaponNum != weaponManager.primaryWeaponNum)
            {
                WeaponChange(weaponManager.primaryWeaponNum);
            }

            activeVeaponNum = networkAgent.ActiveVeaponNum;
        }
    }

    /// <summary>
    /// Rolls a new aim error on each call, so the miss changes twice per think cycle. It then picks
    /// one destination mode: guard, wander, orbit, retreat or approach.
    /// </summary>
    void SetTargetPosition()
    {
        if (accuracy < 1)
        {
            accuracyCoeff = 1 - accuracy;
            accuracyCoefficient = new Vector3(UnityEngine.Random.Range(-accuracyCoeff, accuracyCoeff), UnityEngine.Random.Range(-accuracyCoeff, accuracyCoeff), UnityEngine.Random.Range(-accuracyCoeff, accuracyCoeff));
        }

        if (navMeshAgent == null) return;

        if (!navMeshAgent.enabled) navMeshAgent.enabled = true;

        if (protectableObjectTransform == null)
        {
            if (targetTransform == null)
            {
                navMeshAgent.isStopped = false;

                // The wander point is 20 ahead, turned by a random angle about this unit.
                randomPos = myTransform.forward * 20;
                randomRot = UnityEngine.Random.Range(0f, 360f);
                randomPos = myTransform.position + Quaternion.Euler(0, randomRot, 0) * randomPos;

                tp = randomPos;
            }
            else
            {
                tp = targetPositionCorrectedWalk;

                // Orbit point: 60–90% of shootRadius out from the target on this unit's side,
                // turned 30°·fireAvoidCoeff either way. With shootRadius 30 that is 18–27 units
                // away.
                if (alwaysMove)
                {
                    if (canSeeTarget)
                    {
                        randomPos = myTransform.position - targetPositionCorrectedWalk;
                        randomPos = new Vector3(randomPos.x, 0, randomPos.z);
                        randomPos = randomPos.normalized;
                        randomPos = randomPos * shootRadius * UnityEngine.Random.Range(0.6f, 0.9f);

                        // Integer Random.Range excludes its maximum, so this picks 0 or 1, which
                        // becomes −1 or +1.
                        randomRot = fireAvoidCoeff * 30 * (UnityEngine.Random.Range(0, 2) * 2 - 1);
                        randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;
                    }
                    else
                    {
                        // When the target is not visible, the unit heads straight for the lead
                        // point to regain sight.
                        randomPos = Vector3.zero;
                    }

                    tp += randomPos;
                }
                else if (minRadius > 0 && distanceToTarget < minRadius)
                {
                    // Retreat point: the same kind of offset as the orbit, but in 3D and at 50–90%
                    // of shootRadius.
                    navMeshAgent.isStopped = false;

                    randomPos = (myTransform.position - targetPositionCorrectedWalk).normalized;
                    randomPos = randomPos * shootRadius * UnityEngine.Random.Range(0.5f, 0.9f);

                    randomRot = fireAvoidCoeff * 30 * (UnityEngine.Random.Range(0, 2) * 2 - 1);
                    randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;

                    tp += randomPos;
                }
                else
                {
                    if (distanceToTarget < stopRadius * 0.8f && canSeeTarget)
                    {
                        // Returns before SetDestination, so the stopped agent keeps its old path
                        // and does not move.
                        navMeshAgent.isStopped = true;

                        return;
                    }

                    navMeshAgent.isStopped = false;

                    // Within 20 units, half the approach vector turned ±135° is added. For a
                    // target 10 units ahead, this moves the destination 5 units off the lead point
                    // toward a flank.
                    if (distanceToTarget < 20)
                    {
                        randomPos = targetPositionCorrectedWalk - myTransform.position;

                        randomRot = fireAvoidCoeff * 135 * (UnityEngine.Random.Range(0, 2) * 2 - 1);
                        randomPos = Quaternion.Euler(0, randomRot, 0) * randomPos;

                        tp += randomPos / 2;
                    }
                }

            }
        }
        else
        {
            navMeshAgent.isStopped = false;

            tp = protectableObjectTransform.position;
        }

        // A NaN destination is never sent. For example, a zero myMaxSpeed makes walkTimeToTarget
        // infinite, and infinity times a zero velocity component is NaN.
        if (float.IsNaN(tp.x)) return;
        navMeshAgent.SetDestination(tp);
    }

    Coroutine findNewTargetCoroutine;
    /// <summary>
    /// Dividing distance by targetPriority makes higher-priority characters count as nearer;
    /// priority 2 halves the distance. Healers pick the injured ally with the lowest score. Others
    /// pick the nearest enemy in range, optionally preferring the first visible one.
    /// </summary>
    IEnumerator FindNewTarget()
    {
        target = null;
        lookAtActorId = -1;

        myTeamId = networkAgent.TeamIdAi;

        searchableCharactersSort.Clear();

        if (healer)
        {
            float targetHealth = 0;
            // Starting at 1 means characters at full health can never be chosen.
            float lowestHealth = 1;

            if (protectableObjectTransform != null) scanRadius = shootRadius;
            else scanRadius = 25;

            for (int i = 0; i < searchableCharacters.Count; i++)
            {
                searchableCharacter = searchableCharacters[i];

                if (searchableCharacter.scTransform == myTransform) continue;
                if (searchableCharacter.scTeamId != myTeamId) continue;

                distance = Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position);
                distance = distance / searchableCharacter.targetPriority;

                if (distance > scanRadius) continue;

                targetHealth = searchableCharacter.csCharacterStats.currentHealth / searchableCharacter.csCharacterStats.maxHealth;

                if (targetHealth >= 1) continue;

                // Health is divided by 1 + tan(π/2·(1 − d/scan)), which lowers the score of nearer
                // allies. At d = scan the score is the raw health; at half range it is halved;
                // near 0 it goes toward 0.
                targetHealth = targetHealth / (1 + Mathf.Tan((Mathf.PI / 2) * (1 - (distance / scanRadius))));

                // Cubing boosts players and bases: 0.5 becomes 0.125.
                if (searchableCharacter.scIsPlayer || searchableCharacter.scIsBase) targetHealth = Mathf.Pow(targetHealth, 3);

                if (targetHealth < lowestHealth)
                {
                    targetSearchabelCharacter = searchableCharacter;
                    lowestHealth = targetHealth;
                    target = searchableCharacter.scTransform;
                    lookAtActorId = searchableCharacter.characterId;
                }
            }

            if (target != null) targetBounds = targetSearchabelCharacter.scBounds;

            targetTransform = target;
        }
        else
        {
            targetDistance = scanRadius;

            for (int i = 0; i < searchableCharacters.Count; i++)
            {
                searchableCharacter = searchableCharacters[i];

                if (searchableCharacter.scTransform == myTransform) continue;
                if (searchableCharacter.scTeamId == myTeamId) continue;

                if (searchableCharacter.IsInvisible) continue;

                distance = Vector3.Distance(searchableCharacter.scTransform.position, myTransform.position);
                distance = distance / searchableCharacter.targetPriority;

                if (distance > scanRadius) continue;

                searchableCharactersSort.Add(searchableCharacter);

                if (distance < targetDistance)
                {
                    targetSearchabelCharacter = searchableCharacter;
                    targetDistance = distance;
                    target = searchableCharacter.scTransform;
                    lookAtActorId = searchableCharacter.characterId;
                }
            }

            if (searchableCharactersSort.Count == 0)
            {
                targetTransform = null;
                lookAtActorId = -1;
                yield break;
            }

            if (targetDistance > scanRadius)
            {
                targetTransform = null;
                lookAtActorId = -1;
                yield break;
            }

            // Beyond 50 effective units the nearest target is taken without a sight check.
            if (targetDistance > 50)
            {
                targetBounds = targetSearchabelCharacter.scBounds;
                targetTransform = target;
                yield break;
            }

            if (!advancedAi)
            {
                targetBounds = targetSearchabelCharacter.scBounds;
                targetTransform = target;
                yield break;
            }

            // Sorted by ascending targetPriority, and then tested with one raycast per frame, so
            // this pass can take several frames.
            searchableCharactersSort.Sort(delegate (SearchableCharacter sc1, SearchableCharacter sc2) { return sc1.targetPriority.CompareTo(sc2.targetPriority); });

            for (int i = 0; i < searchableCharactersSort.Count; i++)
            {
                searchableCharacter = searchableCharactersSort[i];

                if (searchableCharacter != null && CanSeeTarget(searchableCharacter.scTransform, searchableCharacter.visCheckTransform))
                {
                    targetSearchabelCharacter = searchableCharacter;
                    targetTransform = searchableCharacter.scTransform;
                    lookAtActorId = searchableCharacter.characterId;
                    targetBounds = searchableCharacter.scBounds;
                    yield break;
                }
                yield return null;
            }

            // If no candidate was visible, the nearest one is kept.
            targetTransform = target;
            targetBounds = targetSearchabelCharacter.scBounds;
        }
    }

    /// <summary>
    /// Only the controlling peer runs the hack; NetworkAgent carries the result to other copies.
    /// </summary>
    public void Hack(int hackerId, float hackDuration)
    {
        if (!localControl) return;

        StartCoroutine(HackCor(hackerId, hackDuration));
    }

    /// <summary>
    /// Changing TeamIdAi makes the next FindNewTarget treat hackerId's team as allies, because it
    /// reads the team on each scan. Protector mode is paused for the duration and then restored.
    /// </summary>
    IEnumerator HackCor(int hackerId, float hackDuration)
    {
        networkAgent.Hacked = true;

        networkAgent.TeamIdAi = hackerId;

        bool isProtectorTemp = protector;

        if (isProtectorTemp)
        {
            protector = false;
            protectableObjectTransform = null;
        }

        float hackTime = 0;
        while (hackTime < hackDuration)
        {
            hackTime += Time.deltaTime;
            yield return null;
        }

        protector = isProtectorTemp;

        networkAgent.Hacked = false;
    }

    /// <summary>
    /// Also resets searchableCharacters to the shared static list. It looks for this drone owner's
    /// player character, asks its formation helper for a slot, and falls back to the player
    /// transform if the slot is null or the lookup throws.
    /// </summary>
    Transform FindProtectableTarget()
    {
        Transform target = null;

        if (networkAgent == null) return null;

        myPlayerId = networkAgent.PlayerId;
        searchableCharacters = CharacterStats.searhableCharacters;

        for (int i = 0; i < searchableCharacters.Count; i++)
        {
            searchableCharacter = searchableCharacters[i];

            if (searchableCharacter.scTransform == myTransform) continue;
            if (!searchableCharacter.scIsPlayer) continue;

            int playerId = searchableCharacter.scPlayerId;
            if (playerId == myPlayerId)
            {
                try
                {
                    dph = searchableCharacter.transform.GetComponent<ComponentFinder>().DroneFormationHelper();
                    target = dph.getFormationPosition(myTransform);
                    if (target == null) target = searchableCharacter.scTransform;
                }
                catch
                {
                    target = searchableCharacter.scTransform;
                }

                break;
            }
        }

        return target;
    }

    /// <summary>
    /// Casts up to 100 units from the eye toward the check point. It returns true only when the
    /// first collider hit belongs to the target object itself; a miss or any other hit returns
    /// false.
    /// </summary>
    bool CanSeeTarget(Transform _targetObject, Transform _targetPoint)
    {
        if (Physics.Raycast(eyePoint.position, _targetPoint.position - eyePoint.position, out hit, 100, layerMask))
        {
            if (hit.transform == _targetObject) return true;
            else return false;
        }
        return false;
    }

    /// <summary>
    /// Forwards only changes to WeaponManager, so calling it every frame is cheap.
    /// </summary>
    void StartFire(bool fire)
    {
        if (shooting == fire) return;

        shooting = fire;

        weaponManager.StartFire(fire);
    }

    /// <summary>
    /// Wraps x and y into −180..180 and drops z; 270 becomes −90, for example.
    /// </summary>
    Vector3 NormVector(Vector3 source)
    {
        x = source.x;
        y = source.y;

        if (x < -180) x += 360;
        else if (x > 180) x -= 360;
        if (y < -180) y += 360;
        else if (y > 180) y -= 360;

        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// Refreshes shellSpeed so lead prediction matches the new weapon.
    /// </summary>
    public void WeaponChange(int weaponNum)
    {
        weaponManager.WeaponChange(weaponNum);
        activeVeaponNum = weaponManager.ActiveWeaponNum;
        shellSpeed = weaponManager.ShellSpeed;
    }

    void SubscribeArmoryEvent(bool subScribe)
    {
        if (subScribe) ArmoryManager.OnSelectWeaponEvent += WeaponChange;
        else ArmoryManager.OnSelectWeaponEvent -= WeaponChange;
    }

    void SetTargetId(int _targetId)
    {
        lookAtActorId = _targetId;
        networkAgent.LookAtTargetId = _targetId;
    }

    void ResetTargetId()
    {
        // Skips the write when already cleared, so idle frames do not keep rewriting network
        // state.
        if (networkAgent.LookAtTargetId == -1) return;

        lookAtActorId = -1;
        networkAgent.LookAtTargetId = -1;
        networkAgent.LookAtTargetIdCompensationV3 = Vector3.zero;
    }

    /// <summary>
    /// Waits two frames before reading NetworkAgent. With no NetworkAgent the unit is treated as
    /// locally controlled. Only local units are moved onto the navmesh and start thinking; every
    /// copy starts AimCooldown.
    /// </summary>
    IEnumerator FindNetworkAgent()
    {
        yield return null;
        yield return null;

        networkAgent = transform.GetComponent<NetworkAgent>();

        if (networkAgent != null) localControl = networkAgent.LocalControl;
        else localControl = true;

        if (localControl)
        {
            if (navMeshAgent != null)
            {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(gameObject.transform.position, out hit, 500, NavMesh.AllAreas))
                {
                    gameObject.transform.position = hit.position;
                }
                else
                {
                    Debug.LogError("Could not find position on NavMesh!");
                }
                navMeshAgent.enabled = false;
                navMeshAgent.enabled = true;
            }
            thinkCoroutine = StartCoroutine(ThinkCoroutine());

            if (protector)
            {
                SetDroneMode(DroneModeControl.DefenceMode);
            }
        }

        StartCoroutine(AimCooldown());

        PlayerController pc = GetComponent<PlayerController>();
        // Autopilot means a PlayerController exists but is not active; only then does armory
        // selection drive this unit's weapon.
        bool autoPilot = pc != null ? !pc.isActiveAndEnabled : false;

        weaponManager.InitializePlayerWeaponManager(false, autoPilot);
        shellSpeed = weaponManager.ShellSpeed;

        if (autoPilot)
        {
            SubscribeArmoryEvent(true);
        }

    }

    /// <summary>
    /// Runs after Awake, so originalMovingSpeed is already cached. Speeds are reset on every
    /// enable.
    /// </summary>
    private void OnEnable()
    {
        if (navMeshAgent != null)
        {
            myMaxSpeed = originalMovingSpeed;
            regularMovingSpeed = myMaxSpeed;
        }
        else
        {
            originalMovingSpeed = 0;
            regularMovingSpeed = 0;
        }

        rotationSpeedFar = rotationSpeed;
        rotationSpeedClose = rotationSpeed * 2;
        rotationSpeedCorrect = rotationSpeedFar;

        rotationSpeedNoTarget = Mathf.Min(rotationSpeed, 25);

        target = null;
        targetTransform = null;
        canSeeTarget = false;

        StartCoroutine(FindNetworkAgent());

        if (stopRadius == 0) stopRadius = shootRadius;

        if (weaponPlatformSplitRotation)
        {
            qWPVerticalStart = weaponPlatformVertical.transform.localRotation;
        }

        // Units with short range rescan more often.
        maxFindNewTargetIterations = shootRadius > 5 ? 3 : 1;
    }

    /// <summary>
    /// Stops every coroutine, including the think and aim loops and any hack timer, so re-enabling
    /// starts them again from OnEnable.
    /// </summary>
    private void OnDisable()
    {
        targetTransform = null;
        protectableObjectTransform = null;
        if (findNewTargetCoroutine != null) StopCoroutine(findNewTargetCoroutine);

        StopAllCoroutines();
        SubscribeArmoryEvent(false);
        StartFire(false);

        if (networkAgent != null) networkAgent.Shooting = false;

        if (navMeshAgent != null)
        {
            if (navMeshAgent.isActiveAndEnabled) navMeshAgent.isStopped = true;

            myMaxSpeed = originalMovingSpeed;
            regularMovingSpeed = myMaxSpeed;
        }

        if (factLookAt != null) factLookAt.localPosition = new Vector3(0, 0, 50);
    }

    /// <summary>
    /// The horizontal pivot's parent serves as the base whose up axis defines the yaw plane. A
    /// missing vertical pivot selects single-pivot aiming.
    /// </summary>
    void FindComponents()
    {
        myTransform = GetComponent<Transform>();

        navMeshAgent = myTransform.GetComponentInChildren<NavMeshAgent>();
        if (navMeshAgent != null) nmaToFollow = navMeshAgent.transform;

        cf = GetComponent<ComponentFinder>();
        weaponPlatformHorizontal = cf.WeaponPlatformHorizontal();
        weaponPlatformVertical = cf.WeaponPlatformVertical();
        factLookAt = cf.FactLookAt();
        weaponPlatformBase = weaponPlatformHorizontal.parent;

        eyePoint = cf.EyePoint();
        weaponManager = GetComponent<WeaponManager>();

        weaponPlatformSplitRotation = weaponPlatformVertical != null;

        searchableCharacters = CharacterStats.searhableCharacters;

        if (navMeshAgent != null) originalMovingSpeed = navMeshAgent.speed;
        else originalMovingSpeed = 0;
    }
}
