/*
 * Moves and fights with one networked unit. Every client steps the unit toward the synced
 * moveTarget each frame, but only the owning client runs the Move, AttackMove, Patrol and Attack
 * logic. That logic sets destinations through CmdSetTargetPosition and fires through
 * CmdCreateBullet, which the server relays so every client spawns a bullet. AutoFindTarget
 * repeatedly picks the nearest enemy Damageable, and UpdateUnitState switches states and prepares
 * targets or patrol points. SetUp must run first, because Update does nothing while unit is unset,
 * and patrolLine exists only on the owning client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class UnitControl : NetworkBehaviour {

    [SerializeField] private MoveState unitState = MoveState.Move;
    /// <summary>
    /// Clients change this only through CmdSetTargetPosition, but the server also jitters it when
    /// units overlap.
    /// </summary>
    [SyncVar] private Vector3 moveTarget;
    private bool targetAchieved = false;
    /// <summary>
    /// Index 0 is where the patrol started and index 1 is the clicked point.
    /// </summary>
    private Vector3[] patrolPoints = new Vector3[2];
    /// <summary>
    /// Vector3.zero means "not set". savedCurrentPatrolPoint holds the patrol leg a fight
    /// interrupted, and stopPatrolPosition holds where the unit left its route.
    /// </summary>
    private Vector3 savedCurrentPatrolPoint = Vector3.zero, stopPatrolPosition = Vector3.zero;

    [Header("Unit Prefab data:")]
    public Unit unit;
    [SerializeField] private SpriteRenderer spriteObject, imageMinimap;
    [SerializeField] private GameObject bulletPrefab;

    [Header("Game data:")]
    public SpriteRenderer markedCircle;
    [SerializeField] private LineRenderer lineRenderer;
    private LineRenderer patrolLine;
    [SerializeField] private Damageable attackTarget;
    private float reloadTimer, captureTimer;
    AudioSource audioSource;

    void Start() {
        audioSource = GetComponent<AudioSource>();
        // Starting with the target at the current position keeps the unit still until it gets an
        // order.
        moveTarget = transform.position;

        if (hasAuthority) {
            patrolLine = GetComponent<LineRenderer>();
            // Searches for targets five times a second instead of every frame.
            InvokeRepeating(nameof(AutoFindTarget), 0, 0.2f);
        }
    }

    void Update() {
        if (!unit) return;

        // The unit counts as arrived when both x and y are within 0.2 of the target; z is ignored.
        // For example, offsets of 0.1 and 0.3 still count as moving.
        targetAchieved = (Mathf.Abs(transform.position.x - moveTarget.x) > 0.2f || Mathf.Abs(transform.position.y - moveTarget.y) > 0.2f) ? false : true;
        if(!targetAchieved) {
            if (!audioSource.isPlaying)
                audioSource.Play();
            GoToTarget();
        } else {
            audioSource.Stop();
        }

        if (hasAuthority) {
            reloadTimer += Time.deltaTime;
            switch (unitState) {
                // Plain Move never chases. It fires only while standing still and drops a target
                // that is beyond range.
                case MoveState.Move:
                    if (attackTarget) {
                        float _distance = Vector3.Distance(transform.position, attackTarget.transform.position);

                        if (targetAchieved) {
                            if (_distance > unit.range)
                                attackTarget = null;
                            if (_distance <= unit.range) {
                                // A shot needs more than 1/attackSpeed seconds since the last one,
                                // so attackSpeed 2 allows one shot every 0.5 seconds.
                                if (reloadTimer > 1 / unit.attackSpeed && targetAchieved) {
                                    // Damage comes from the Attack coroutine after a travel delay,
                                    // separately from the bullet spawned on all clients.
                                    CmdCreateBullet(transform.position, PlayerGameStats.localInstance.color, attackTarget.gameObject);
                                    StartCoroutine(Attack(attackTarget));
                                    reloadTimer = 0;
                                }
                            }
                        }
                    }
                    break;
                // AttackMove chases targets that are between range and view range, and forgets
                // targets beyond view range. Within range it stops, and fires once arrival is
                // detected.
                case MoveState.AttackMove:
                    if (attackTarget) {
                        float _distance = Vector3.Distance(transform.position, attackTarget.transform.position);

                        if (_distance > unit.range && _distance <= unit.viewRange) {
                            CmdSetTargetPosition(attackTarget.transform.position);
                        } else if (_distance > unit.viewRange)
                            attackTarget = null;

                        if (_distance <= unit.range) {
                            // The stop is sent this frame, but the shot waits until targetAchieved
                            // turns true.
                            if (!targetAchieved) 
                                CmdSetTargetPosition(transform.position);

                            if (reloadTimer > 1 / unit.attackSpeed && targetAchieved) {
                                CmdCreateBullet(transform.position, PlayerGameStats.localInstance.color, attackTarget.gameObject);
                                StartCoroutine(Attack(attackTarget));
                                reloadTimer = 0;
                            }
                        }
                    }
                    break;
                case MoveState.Patrol:
                    // On arrival the unit heads for whichever patrol point is farther away, so it
                    // shuttles between the two.
                    if (targetAchieved && savedCurrentPatrolPoint == Vector3.zero) { //patrol between points
                        CmdSetTargetPosition((Vector3.Distance(transform.position, patrolPoints[0]) > Vector3.Distance(transform.position, patrolPoints[1])) ? patrolPoints[0] : patrolPoints[1]);
                    }

                    if (attackTarget) { //Patrol attack
                        float _distance = Vector3.Distance(transform.position, attackTarget.transform.position);
                        if (_distance <= unit.range) {
                            // The interrupted leg and the departure spot are recorded only once,
                            // on the first frame in range.
                            savedCurrentPatrolPoint = savedCurrentPatrolPoint == Vector3.zero ? moveTarget : savedCurrentPatrolPoint;
                            stopPatrolPosition = stopPatrolPosition == Vector3.zero ? transform.position : stopPatrolPosition;

                            if (!targetAchieved)
                                CmdSetTargetPosition(transform.position);

                            // Patrol fires without waiting for targetAchieved.
                            if (reloadTimer > 1 / unit.attackSpeed) {
                                CmdCreateBullet(transform.position, PlayerGameStats.localInstance.color, attackTarget.gameObject);
                                StartCoroutine(Attack(attackTarget));
                                reloadTimer = 0;
                            }
                        } else if(savedCurrentPatrolPoint != Vector3.zero) {
                            // An escaping target is chased only while the unit is within 6 units
                            // of where it left the route. Otherwise the unit resumes the saved leg
                            // and clears both markers.
                            if(_distance > unit.range && Vector3.Distance(transform.position, stopPatrolPosition) < 6f) { 
                                CmdSetTargetPosition(attackTarget.transform.position);
                            } else {
                                CmdSetTargetPosition(savedCurrentPatrolPoint);
                                savedCurrentPatrolPoint = Vector3.zero;
                                stopPatrolPosition = Vector3.zero;
                            }
                        }
                        
                    } else if(savedCurrentPatrolPoint != Vector3.zero) { //go back to patrol route, when target escaped
                        CmdSetTargetPosition(savedCurrentPatrolPoint);
                        savedCurrentPatrolPoint = Vector3.zero;
                        stopPatrolPosition = Vector3.zero;
                    }
                    break;
                // Attack chases its target at any distance. When the target is gone, the unit
                // falls back to AttackMove at its current position, which searches for a new
                // target there.
                case MoveState.Attack:
                    if (attackTarget) {
                        float _distance = Vector3.Distance(transform.position, attackTarget.transform.position);
                        if (_distance > unit.range) {
                            CmdSetTargetPosition(attackTarget.transform.position);
                        }
                         
                        if (_distance <= unit.range) {
                            if (!targetAchieved) CmdSetTargetPosition(transform.position);
                            if (reloadTimer > 1 / unit.attackSpeed && targetAchieved) {
                                CmdCreateBullet(transform.position, PlayerGameStats.localInstance.color, attackTarget.gameObject);
                                StartCoroutine(Attack(attackTarget));
                                reloadTimer = 0;
                            }
                        }
                        
                    } else {
                        UpdateUnitState( MoveState.AttackMove, transform.position);
                    }
                    break;
            }
        }
    }

    public void UpdateUnitState(MoveState _newState, Vector3 _clickPoint) {
        unitState = _newState;
        // Clears the patrol line endpoints. MarkUnit redraws them for a patrol.
        patrolLine.SetPosition(0, Vector3.zero);
        patrolLine.SetPosition(1, Vector3.zero);

        switch (_newState) {
            case MoveState.Move:
                SetUpAttackTarget(null);
                break;
            case MoveState.AttackMove:
                // Picks the nearest enemy within view range of the clicked point, or null when
                // there is none.
                SetUpAttackTarget(FindTarget(_clickPoint));
                break;
            case MoveState.Patrol:
                SetUpPatrol(_clickPoint);
                MarkUnit(true);
                break;
            case MoveState.Attack:
                SetUpAttackTarget(FindTarget(_clickPoint));
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the tag, sprite, team color on the sprite, minimap icon and particles, plus starting
    /// health. The tag later decides which Damageables count as enemies.
    /// </summary>
    public void SetUp(Unit _unit, Color _col, string _tag) {
        this.tag = _tag;
        unit = _unit;
        spriteObject.sprite = unit.sprite;
        spriteObject.color = _col;
        imageMinimap.color = _col;
        markedCircle.sprite = unit.markedCircle;
        ParticleSystem.MainModule _main = GetComponent<ParticleSystem>().main;
        _main.startColor = _col;
        GetComponent<Damageable>().SetUpHealth(unit.health);
    }

    IEnumerator Attack(Damageable _target) {
        // Damage lands after distance divided by 20 seconds, so a target 10 units away is hit
        // after 0.5 seconds.
        yield return new WaitForSeconds(Vector3.Distance(this.transform.position, _target.transform.position) / 20f);
        _target.CmdTakeDamage(unit.attack);
    }

    void AutoFindTarget() {
        float _targetDistance = attackTarget ? Vector3.Distance(transform.position, attackTarget.transform.position) : 999;
        if (unitState == MoveState.Move && !attackTarget)
            SetUpAttackTarget(FindTarget(transform.position));

        if (unitState == MoveState.AttackMove && !attackTarget)
            SetUpAttackTarget(FindTarget(transform.position));

        // Patrol searches again whenever its target is missing or beyond attack range.
        if (unitState == MoveState.Patrol && _targetDistance > unit.range)
            SetUpAttackTarget(FindTarget(transform.position));
    }

    Damageable FindTarget(Vector3 _searchPoint) {
        Damageable _returnValue = null;

        List<Damageable> _takeableItems = new List<Damageable>();
        foreach (Damageable _item in PlayerControler.localInstance.damageable) {
            // Skips destroyed entries and anything that shares this unit's tag.
            if (_item && !_item.CompareTag(gameObject.tag)) {
                _takeableItems.Add(_item);
            }
        }

        // Only items inside viewRange can win, and the closest of them is chosen. On a tie, the
        // earlier item in the list stays.
        float _minDistance = 999;
        foreach (Damageable _item in _takeableItems) {
            float _distance = Vector3.Distance(_searchPoint, _item.transform.position);
            if (_distance <= unit.viewRange) {
                if (_distance < _minDistance) {
                    _returnValue = _item;
                    _minDistance = _distance;
                }
            }
        }
        
        return _returnValue;
    }

    public void SetUpAttackTarget(Damageable _target) {
        attackTarget = _target;
    }

    [Command]
    void CmdCreateBullet(Vector3 _pos, Color _col, GameObject _target) { RpcCreateBullet(_pos, _col, _target); }

    [ClientRpc]
    void RpcCreateBullet(Vector3 _pos, Color _col, GameObject _target) {
        var _bullet = Instantiate(bulletPrefab, _pos, Quaternion.identity);
        _bullet.GetComponent<Bullet>().SetUp(_col, _target);
    }

    void GoToTarget() {
        // Clamps the destination to x within ±37 and y within ±99 before moving.
        moveTarget.y = moveTarget.y > 99 ? 99 : (moveTarget.y < - 99 ? -99 : moveTarget.y);
        moveTarget.x = moveTarget.x > 37 ? 37 : (moveTarget.x < -37 ? -37 : moveTarget.x);
        // Moves at moveSpeed units per second straight toward the clamped destination.
        transform.position += (moveTarget - transform.position).normalized * unit.moveSpeed * Time.deltaTime;
    }

    [Command]
    public void CmdSetTargetPosition(Vector3 _takePosition) {
        moveTarget = _takePosition;
    }


    private void OnTriggerStay2D(Collider2D _collisionUnit) {
        // On the server, a unit that has arrived and overlaps a collider in the same scene gets a
        // destination jittered by up to 0.4 on each axis. The jitter is skipped when that point
        // lies inside the other collider. This spreads stacked units apart.
        if (isServer && _collisionUnit.gameObject.scene == gameObject.scene && targetAchieved) {
            Vector3 _newPosition = new Vector3(moveTarget.x + Random.Range(-0.4f, 0.4f), moveTarget.y + Random.Range(-0.4f, 0.4f), 0);
            if (_collisionUnit.bounds.Contains(_newPosition)) {
                return;
            }

            moveTarget = _newPosition;
        }

        if (hasAuthority && _collisionUnit.CompareTag("CaptureGenerator")) {
            // While inside a capture generator, the owner sends 0.2 capture points each time more
            // than 0.1 seconds of overlap have built up.
            captureTimer += Time.deltaTime;
            if(captureTimer > 0.1f) {
                _collisionUnit.GetComponent<CaptureGenerator>().CmdAddCapturePoints(0.2f, gameObject.tag, spriteObject.color, PlayerGameStats.localInstance);
                captureTimer = 0;
            }
        }
    }

    public void StopMoving() {
        CmdSetTargetPosition(transform.position);
        // Switching to Move also clears the attack target.
        UpdateUnitState(MoveState.Move, transform.position);
    }

    void SetUpPatrol(Vector3 patrolPoint) {
        patrolPoints[0] = transform.position;
        patrolPoints[1] = patrolPoint;
    }

    public void ShowHPLineRenderer(bool _show) {
        lineRenderer.enabled = _show;
    }

    /// <summary>
    /// Shows or hides the selection circle and the patrol line. In Patrol the line joins both
    /// points at z 1, drawn from a copy so the stored points keep their z.
    /// </summary>
    public void MarkUnit(bool _setUp) {
        markedCircle.enabled = _setUp;
        patrolLine.enabled = _setUp;
        if (unitState == MoveState.Patrol) {
            Vector3[] _points = (Vector3[])patrolPoints.Clone();
            _points[0].z = _points[1].z = 1;
            patrolLine.SetPositions(_points);
        }
    }
}
