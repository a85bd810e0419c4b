/*
 * Runs one player's side of a networked real-time strategy match: camera scrolling, hover
 * highlighting, drag-box and saved-group selection, move orders in formation, and spawn requests
 * for units and buildings. Update runs only on the owning client and reads input each frame,
 * acting on the shared lists unitsList, markedUnits, damageable and savedUnits. The spawn methods
 * charge gems locally, then send a Command. On the server the Command instantiates the object,
 * moves it into the match scene, tags it with the match id and spawns it. Rpcs then hand the new
 * object back to its owner's lists and set up its colour and team on every client.
 */
using System.Collections.Generic;

using UnityEngine;
using Mirror;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class PlayerControler : NetworkBehaviour
{
    /// <summary>
    /// Assigned in Start only by the instance the local client has authority over, so it always
    /// refers to this client's own controller.
    /// </summary>
    public static PlayerControler localInstance;

    LineRenderer lr;
    Vector3 clickPosition;
    /// <summary>
    /// Corners of the selection rectangle, in order: press point, (press.x, cursor.y), cursor,
    /// (cursor.x, press.y). Elements 0 and 2 are opposite corners and are what MarkUnits receives.
    /// </summary>
    private Vector3[] points = new Vector3[4];
    [SerializeField] private Camera myCamera;
    [SerializeField] private float cameraMoveSpeed;
    [SerializeField] private Texture2D cursorWhite;
    [SerializeField] private Texture2D cursorRed;

    [SerializeField] private Clicker clicker;
    [SerializeField] private GameObject nameTag;
    [SerializeField] private TextMesh nameTagText;
    private Damageable tagedUnit;

    /// <summary>
    /// Indexed by playerIndex - 1, on clients in Start and on the server in the spawn Commands, so
    /// playerIndex is expected to be between 1 and the array length.
    /// </summary>
    [SerializeField] private Vector3[] startPositions = new Vector3[] { new Vector3(-8, 30 ), new Vector3(8, -30 ), new Vector3(-8, 30), new Vector3(8, -30) };
    [SerializeField] private Vector3[] emptyGeneratorPositions = new Vector3[] { new Vector3(0, 15), new Vector3(0, 0), new Vector3(0, -15) };
    private Vector3 startPos;
    /// <summary>
    /// Ten generator slots, filled from index 0 upward; the count of leading non-null slots decides
    /// both the next slot and the next ring angle.
    /// </summary>
    private Generator[] generatos = new Generator[10];


    /// <summary>
    /// Server-set flag that gates every order and spawn key in Update. Camera scrolling still runs
    /// when it is false.
    /// </summary>
    [SerializeField] [SyncVar] public bool isActiveControler = true;

    [Header("Units:")]
    [SerializeField] private List<UnitControl> unitsList = new List<UnitControl>();
    [SerializeField] public List<UnitControl> markedUnits = new List<UnitControl>();
    [SerializeField] public List<Damageable> damageable = new List<Damageable>();

    [Header("SavedUnits:")]
    [SerializeField] public List<UnitControl>[] savedUnits = new List<UnitControl>[] { new List<UnitControl> (), new List<UnitControl>(), new List<UnitControl>() };

    [Header("Buildings:")]
    [SerializeField] private GameObject[] buildings = new GameObject[2];

    [SerializeField] private MoveState moveState;
    /// <summary>
    /// Holds the state to return to once the cursor leaves an enemy that switched Move into Attack.
    /// </summary>
    private MoveState previousMoveState;

    NetworkMatch networkMatch;
    int GeneratorsCounter;
    bool generatorRequested;    // a generator's slot is known only when the server answers

    [SerializeField] GameObject unitPrefab;
    [SerializeField] private Unit[] unitTyp;

    void Start()
    {
        if(hasAuthority)
        {
            localInstance = this;
            Player.localPlayer.StopRefreshingPlayersInRoom();
        }
        lr = GetComponent<LineRenderer>();
        networkMatch = GetComponent<NetworkMatch>();

        if (isClientOnly)
        {
            // startPos is set only here, from the local player's index, so headquarters,
            // generators and the camera offset all depend on this branch.
            SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetSceneByBuildIndex(2));
            startPos = startPositions[Player.localPlayer.playerIndex - 1];
        }

        myCamera.transform.position += new Vector3(0, startPos.y, 0);

        if (hasAuthority)
        {
            myCamera.gameObject.SetActive(true);
            // Only the owning client requests its headquarters and first generator; the first
            // generator is charged through the same gem check as a G key press.
            SpawnHeadqueater();
            SpawnGenerator();
            // Only the match host asks for the neutral capture generators, so each match gets one
            // set of them.
            if(Player.localPlayer.matchHost)
            {
              SpawnCaptureGenerator();
            }

        }
    }

    void Update()
    {
        if (!hasAuthority)
        {
            return;
        }

        // Runs first each frame so destroyed units are removed from every list before anything
        // below reads them.
        ClearUnitsList();


        //camera moving:
        if (Input.GetKey(KeyCode.UpArrow))
        {
            myCamera.transform.position += Vector3.up * cameraMoveSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.DownArrow))
        {
            myCamera.transform.position += Vector3.down * cameraMoveSpeed * Time.deltaTime;
        }
        // Scroll wheel moves the camera 200 times faster than an arrow key held for the same time.
        myCamera.transform.position += Vector3.up * cameraMoveSpeed * 200 * Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime;
        // Clamps the camera height to the range -90 to 90. When clamping, z is reset to -10 so the
        // orthographic camera stays in front of the scene.
        myCamera.transform.position = myCamera.transform.position.y > 90 ? new Vector3(myCamera.transform.position.x, 90, -10) : myCamera.transform.position;
        myCamera.transform.position = myCamera.transform.position.y < -90 ? new Vector3(myCamera.transform.position.x, -90, -10) : myCamera.transform.position;


        // Code past this point handles orders and spawning, which are blocked while the server
        // marks this controller inactive.
        if (!isActiveControler)
        {
            return;
        }
            if (Input.GetKeyDown(KeyCode.Q))
            {
                Debug.Log("Spawn");
                SpawnUnit(0);
            }
            if (Input.GetKeyDown(KeyCode.W))
            {
                Debug.Log("Spawn");
                SpawnUnit(1);
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                Debug.Log("Spawn");
                SpawnUnit(2);
            }
            if (Input.GetKeyDown(KeyCode.R))
            {
                Debug.Log("Spawn");
                SpawnUnit(3);
            }
            if (Input.GetKeyDown(KeyCode.P))
            {
                ChangeMoveSate(MoveState.Patrol);
            }
            if (Input.GetKeyDown(KeyCode.A))
            {
                // Toggle: from Move or Patrol it switches to AttackMove; from AttackMove or Attack
                // it switches back to Move.
                ChangeMoveSate(moveState == MoveState.Move || moveState == MoveState.Patrol ? MoveState.AttackMove : MoveState.Move);
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                StopMarkedUnits();
            }
            if (Input.GetKeyDown(KeyCode.G))
            {
                Debug.Log("Spawn");
                SpawnGenerator();
            }        

            // Health bars show only while Left Alt is held and hide again on release.
            HpForAllUnits(Input.GetKey(KeyCode.LeftAlt));

            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    savedUnits[0].Clear();
                    foreach (UnitControl uc in markedUnits)
                    {
                        savedUnits[0].Add(uc);
                    }
                    Debug.Log("Save under 1");
                }
                if (Input.GetKeyDown(KeyCode.Alpha2))
                {
                    savedUnits[1].Clear();
                    foreach (UnitControl uc in markedUnits)
                    {
                        savedUnits[1].Add(uc);
                    }
                    Debug.Log("Save under 1");
                }
                if (Input.GetKeyDown(KeyCode.Alpha3))
                {
                    savedUnits[2].Clear();
                    foreach (UnitControl uc in markedUnits)
                    {
                        savedUnits[2].Add(uc);
                    }
                    Debug.Log("Save under 1");
                }
            }
            // Shift plus a number key also reaches here on the same frame, so a stored group is
            // immediately re-selected and marked.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                ClearMarkedUnits();
                foreach (UnitControl uc in savedUnits[0])
                {
                    markedUnits.Add(uc);
                    uc.MarkUnit(true);
                }
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ClearMarkedUnits();
                foreach (UnitControl uc in savedUnits[1])
                {
                    markedUnits.Add(uc);
                    uc.MarkUnit(true);
                }


            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                ClearMarkedUnits();
                foreach (UnitControl uc in savedUnits[2])
                {
                    markedUnits.Add(uc);
                    uc.MarkUnit(true);
                }
            }


            // Sets tagedUnit, which the hover-attack logic below reads on the same frame.
            MarkSingleUnit(myCamera.ScreenToWorldPoint(Input.mousePosition));

            // Hovering an enemy (different tag) in Move mode saves Move and switches to Attack,
            // which gives the red cursor. Once nothing is hovered, the saved state is restored.
            if ((tagedUnit && !tagedUnit.CompareTag(tag)) && moveState == MoveState.Move)
            {
                previousMoveState = moveState;
                ChangeMoveSate(MoveState.Attack);
            }
        else if(!tagedUnit && moveState != previousMoveState && moveState == MoveState.Attack)
        {
            ChangeMoveSate(previousMoveState);
        }

        
        if (Input.GetMouseButtonDown(0))
        {

                // A click on UI keeps the current selection and state; otherwise the selection
                // starts over in Move mode.
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    ChangeMoveSate(MoveState.Move);
                    ClearMarkedUnits();
                }
                clickPosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
            
        }
        if (Input.GetMouseButton(0))
        {
            SetPoints();
            lr.SetPositions(points);
        }
        if (Input.GetMouseButtonUp(0))
        {
            // A plain click with almost no drag becomes a 0.7 by 0.7 box around the click. This
            // lets one unit be selected by clicking it.
            if (Vector3.Distance(points[0], points[2]) < 0.1f)
            {
                points[0] += new Vector3(-0.35f, 0.35f);
                points[2] += new Vector3(0.35f, -0.35f);
            }

            // Appends to markedUnits; the selection was already cleared on press unless that press
            // was over UI.
            MarkUnits(points[0], points[2]);
            ResetPositions();

        }
        if (Input.GetMouseButtonDown(1))
        {
            if (markedUnits.Count > 0)
            {
                // Order matters: units receive the current moveState (for example AttackMove)
                // first, and only then does the state drop back to Move.
                Clicker();
                Vector3 targetPosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
                targetPosition.z = 0;
                MoveMarkedUnits(targetPosition);

            }
            ChangeMoveSate(MoveState.Move);

        }
    }

    /// <summary>
    /// Every damageable not yet selected gets its circle shown only while its collider bounds
    /// contain the cursor, white for own team and red otherwise. The first damageable under the
    /// cursor becomes tagedUnit and keeps the name tag until the cursor leaves that same object.
    /// That holds even if other colliders overlap it.
    /// </summary>
    private void MarkSingleUnit(Vector3 _currentMausePosition)
    {
        _currentMausePosition.z = 0;

        foreach (Damageable dm in damageable)
        {
            if (!markedUnits.Contains(dm.GetComponent<UnitControl>()))
            {
                dm.markedCircle.enabled = dm.GetComponent<Collider2D>().bounds.Contains(_currentMausePosition);

                dm.markedCircle.color  = dm.CompareTag(tag) ? new Color(255, 255, 255,0.2f) : new Color(255, 0, 0, 0.2f) ;
            }

                if ((dm.GetComponent<Collider2D>().bounds.Contains(_currentMausePosition)&&!tagedUnit))
            {
                tagedUnit = dm;
                nameTag.SetActive(true);
                Vector3 tempPosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
                // Places the name tag two world units below the cursor.
                tempPosition = new Vector3(tempPosition.x, tempPosition.y - 2 );
                nameTag.transform.position = tempPosition;
                nameTagText.text = tagedUnit.name;
                nameTagText.color = tagedUnit.CompareTag(tag) ? new Color(255, 255, 255,1) : new Color(255, 0, 0, 1);
            }
            else if (!dm.GetComponent<Collider2D>().bounds.Contains(_currentMausePosition) && tagedUnit == dm)
            {
                tagedUnit = null;
                nameTag.SetActive(false);
            }
        }

    
    }

    private void SetPoints()
    {
        Vector3 currentMausePosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
        points[0] = new Vector3(clickPosition.x, clickPosition.y);
        points[1] = new Vector3(clickPosition.x, currentMausePosition.y);
        points[2] = new Vector3(currentMausePosition.x, currentMausePosition.y);
        points[3] = new Vector3(currentMausePosition.x, clickPosition.y);
    }

    private void ResetPositions()
    {
        for (int i = 0; i < 4; i++)
        {
            lr.SetPosition(i, Vector3.zero);
            points[i] = Vector3.zero;
        }
    }

    /// <summary>
    /// A unit counts as inside only if it lies strictly between the two corners on both axes,
    /// whatever the drag direction. A unit exactly on an edge is left out.
    /// </summary>
    private void MarkUnits(Vector3 startPoint, Vector3 finishPoint)
    {
        foreach (UnitControl uc in unitsList)
        {
            Vector3 ucPosition = uc.transform.position;
            if ((ucPosition.x > startPoint.x && ucPosition.x < finishPoint.x) || (ucPosition.x < startPoint.x && ucPosition.x > finishPoint.x))
            {
                if ((ucPosition.y > startPoint.y && ucPosition.y < finishPoint.y) || (ucPosition.y < startPoint.y && ucPosition.y > finishPoint.y))
                {
                    markedUnits.Add(uc);
                    uc.MarkUnit(true);



                }

            }
        }
    }

    private void ClearMarkedUnits()
    {
        foreach (UnitControl uc in markedUnits)
        {
            uc.MarkUnit(false);
        }
        markedUnits.Clear();
    }

    private void HpForAllUnits(bool _show)
    {
        foreach (UnitControl uc in unitsList)
        {
           uc.ShowHPLineRenderer(_show);
        }
    }

    private void ClearUnitsList ()
    {
        // Unity-destroyed objects compare equal to null, so this drops units that died since the
        // last frame.
        unitsList.RemoveAll(x => x == null);
        markedUnits.RemoveAll(x => x == null);
        damageable.RemoveAll(x => x == null);
        for (int i = 0; i < savedUnits.Length; i++)
        { savedUnits[i].RemoveAll(x => x == null); }

        // Keeps the player's unit counter in step with the cleaned list, which SpawnUnit checks
        // against the 150-unit cap.
        PlayerGameStats.localInstance.unitAmout = unitsList.Count;
    }

    /// <summary>
    /// The formation has 1 + 5 + 10 + 20 + 30 + 40 + 50 + 60 = 216 slots: the target itself, then
    /// rings at radius 1 to 7. Units take slots in selection order. A 217th unit would wrap to the
    /// centre slot again through the modulo.
    /// </summary>
    private void MoveMarkedUnits(Vector3 _targetPosition)
    {

        int i = 0;
        List<Vector3> positionList =  GetPositionListAround(_targetPosition, new float[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f }, new int[] { 5, 10, 20, 30, 40, 50, 60 });
        foreach(UnitControl uc in markedUnits)
        {
            if(uc == null)
            {
                // A null entry stops the whole loop, so units after it get no order this click.
                return;
            }
            uc.CmdSetTargetPosition(positionList[i]);
            uc.UpdateUnitState(moveState, positionList[i]);
            i = (i + 1) % positionList.Count;
        }
    }

    private List<Vector3> GetPositionListAround(Vector3 _startPosition, float[] _ringDistanceArray, int[] _ringPositionCountArray)
    {
        List<Vector3> positionList = new List<Vector3>();
        positionList.Add(_startPosition);
        for(int i = 0; i < _ringDistanceArray.Length; i++)
        {
            positionList.AddRange(GetPositionListAround(_startPosition, _ringDistanceArray[i], _ringPositionCountArray[i]));

        }
        return positionList;
    }

    private List<Vector3> GetPositionListAround(Vector3 _startPosition, float _distance, int _positionCount)
    {
        List<Vector3> positionList = new List<Vector3>();
        for(int i=0; i < _positionCount; i++)
        {
            // Spreads the points evenly over the ring. For example, 5 points give angles 0, 72,
            // 144, 216 and 288 degrees. Each point is jittered by up to 0.2 on each axis so units
            // do not stack exactly.
            float angle = i * (360f / _positionCount);
            Vector3 dir = ApplyRotationToVector(new Vector3(1, 0), angle);
            Vector3 position = _startPosition + dir * _distance + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f));
            positionList.Add(position);
        }
        return positionList;
    }

    private Vector3 ApplyRotationToVector(Vector3 vec, float angle)
    {
        return Quaternion.Euler(0, 0, angle) * vec;
    }
    /// <summary>
    /// Stores the state and sets the cursor to match it: white for Move and Patrol, red for
    /// AttackMove and Attack. Other states keep the current cursor.
    /// </summary>
    public void ChangeMoveSate(MoveState _moveState)
    {
        moveState = _moveState;
        switch (_moveState)
        {

            case MoveState.Move: Cursor.SetCursor(cursorWhite, new Vector2(0, 0), CursorMode.Auto); break;
            case MoveState.AttackMove: Cursor.SetCursor(cursorRed, new Vector2(0, 0), CursorMode.Auto); break;
            case MoveState.Patrol: Cursor.SetCursor(cursorWhite, new Vector2(0, 0), CursorMode.Auto); break;
            case MoveState.Attack: Cursor.SetCursor(cursorRed, new Vector2(0, 0), CursorMode.Auto); break;
            default: break;
        }
    }

    public void StopMarkedUnits ()
    {
        foreach(UnitControl uc in markedUnits)
        {
            Debug.Log ("stop units");
            uc.StopMoving();
        }
    }

   
    private void Clicker()
    {
        // Stopping before Play restarts the click marker's animation when orders come in quick
        // succession.
        clicker.GetComponent<Animation>().Stop();
        Vector3 mausePosition = myCamera.ScreenToWorldPoint(Input.mousePosition);
        mausePosition = new Vector3(mausePosition.x, mausePosition.y, 0);
        clicker.transform.position = mausePosition;

        clicker.SetColor(moveState == MoveState.AttackMove || moveState == MoveState.Attack ? Color.red : Color.white);
        clicker.GetComponent<Animation>().Play();
    }
    public void SpawnUnit(int _unitID)
    {
        // Gems are deducted on the client before the Command is sent. The else branches tell apart
        // a gem shortfall from the 150-unit cap.
        if(PlayerGameStats.localInstance.gemsAmout >= unitTyp[_unitID].cost && unitsList.Count < 150)
        {
            PlayerGameStats.localInstance.gemsAmout -= unitTyp[_unitID].cost;
            CmdSpawnUnit(_unitID, startPos, PlayerGameStats.localInstance.color, this, Player.localPlayer, tag);
        }
        else if (PlayerGameStats.localInstance.gemsAmout < unitTyp[_unitID].cost)
        {
            HudManager.instance.noGemsAnim.Stop();
            HudManager.instance.noGemsAnim.Play();
        }
        else
        {
            HudManager.instance.unitLimitAnim.Stop();
            HudManager.instance.unitLimitAnim.Play();
        }
    }

    [Command] private void CmdSpawnUnit(int _unitID, Vector3 _position, Color _col, PlayerControler _pc, Player _player, string _tag)
    {
        if (_unitID < 0 || _unitID >= unitTyp.Length) return;
        // The sender's own controller, player, team and start position, whatever the command names.
        _pc = this; _player = connectionToClient.identity.GetComponent<Player>(); _tag = _player.tag; _position = startPositions[_player.playerIndex - 1];
        // The new unit is placed in the sender's match scene and given the match id. The
        // NetworkMatch id keeps it visible only to connections in that match.
        GameObject _unit = Instantiate(unitPrefab, _position, Quaternion.identity);
        SceneManager.MoveGameObjectToScene(_unit, SceneManager.GetSceneByName("Match " + _player.matchID));
        _unit.GetComponent<NetworkMatch>().matchId = networkMatch.matchId;
        _unit.tag = _tag;
        // Spawned with the sender's connection as owner, so that client gets authority over the
        // unit.
        NetworkServer.Spawn(_unit, connectionToClient);
        // TargetRpc: only the owning client adds the unit to its unitsList. The ClientRpc on the
        // next line sets up type, colour and team on every client.
        AddUnitToList(_unit);
        SignUnit(_pc, _unit, _unitID, _col);
    }
    [TargetRpc] private void AddUnitToList(GameObject _unit)
    {
        unitsList.Add(_unit.GetComponent<UnitControl>());
    }

    [ClientRpc] private void SignUnit(PlayerControler pc, GameObject _unit, int _unitID, Color _col)
    {
        // The team tag comes from the controller passed in, which the Command sets to the sending
        // controller.
        _unit.GetComponent<UnitControl>().SetUp(unitTyp[_unitID], _col, pc.tag);
    }

    public void SpawnHeadqueater()
    {
        CmdSpawnHeadqueater(startPos, PlayerGameStats.localInstance.color, Player.localPlayer);
    }

    [Command] private void CmdSpawnHeadqueater(Vector3 _position, Color _col, Player _player)
    {
        // The server replaces the client-sent player and position with the sender's own Player and
        // its start position, so only the colour argument is used as sent.
        _player = connectionToClient.identity.GetComponent<Player>(); _position = startPositions[_player.playerIndex - 1];
        GameObject _building = Instantiate(buildings[0], _position, Quaternion.identity);
        SceneManager.MoveGameObjectToScene(_building, SceneManager.GetSceneByName("Match " + _player.matchID));
        _building.GetComponent<NetworkMatch>().matchId = networkMatch.matchId;
        NetworkServer.Spawn(_building, connectionToClient);
        RpcStepUpSpawnHeadqueater(_building, _col, _player.tag);
    }

    [ClientRpc] private void RpcStepUpSpawnHeadqueater(GameObject _building, Color _col, string _tag)
    {
        _building.GetComponent<Building>().SetUpBuilding(_col, _tag);

    }

    /// <summary>
    /// Counts the filled leading slots and places the next generator on a radius-8 circle around
    /// the start position, 36 degrees apart. For example, with 3 generators already present the
    /// angle is 108 degrees, giving an offset of about (-2.47, 7.61). Also leaves GeneratorsCounter
    /// at that slot index for TargetSingInGenerator.
    /// </summary>
    private Vector3 SetGeneratorPosition(Vector3 _startPosition)
    {
        GeneratorsCounter = 0;
        for (int i = 0; i < generatos.Length; i++)
        {
            if (generatos[i] == null) break;
            GeneratorsCounter++;
        }
        float angle = GeneratorsCounter * (360f / generatos.Length);
        Vector3 dir = ApplyRotationToVector(new Vector3(1, 0), angle);

        return _startPosition + dir * 8;
    }
    /// <summary>
    /// Returns true only when all ten slots are filled.
    /// </summary>
    private bool CheckGeneratorsLimt()
    {
        for (int i = 0; i < generatos.Length; i++)
        {
            if (generatos[i] == null)
            {
                return false;
            }
        }
        return true;
    }

    public void SpawnGenerator()
    {
        // Blocks a second request until the server's reply fills the slot, so GeneratorsCounter
        // still points at the right index when it arrives.
        if (generatorRequested) return;
        if (!CheckGeneratorsLimt())
        {
            // A generator costs 100 gems, deducted on the client before the request.
            if(PlayerGameStats.localInstance.gemsAmout >= 100)
            {
                PlayerGameStats.localInstance.gemsAmout -= 100;
                generatorRequested = true;
                CmdSpawnGenerator(SetGeneratorPosition(startPos), PlayerGameStats.localInstance.color, Player.localPlayer);
            }
            else
            {
                HudManager.instance.noGemsAnim.Stop();
                HudManager.instance.noGemsAnim.Play();
            }
        }
        else
        {
            HudManager.instance.generatorLimtAnim.Stop();
            HudManager.instance.generatorLimtAnim.Play();

        }
    }

    [Command] private void CmdSpawnGenerator(Vector3 _position, Color _col, Player _player)
    {
        _player = connectionToClient.identity.GetComponent<Player>();
        // Uses the position the client computed in SetGeneratorPosition; only the player is looked
        // up from the connection.
        GameObject _generator = Instantiate(buildings[1], _position, Quaternion.identity);
        SceneManager.MoveGameObjectToScene(_generator, SceneManager.GetSceneByName("Match " + _player.matchID));
        _generator.GetComponent<NetworkMatch>().matchId = networkMatch.matchId;
        NetworkServer.Spawn(_generator, connectionToClient);
        TargetSingInGenerator(_generator);
        RpcStepUpGenerator(_generator, _col, _player.tag);


    }
    [TargetRpc] private void TargetSingInGenerator(GameObject _generator)
    {
        // Relies on GeneratorsCounter still holding the index set when the request was made, then
        // clears the pending flag so G works again.
        generatos[GeneratorsCounter] = _generator.GetComponent<Generator>();
        generatorRequested = false;
    }
    [ClientRpc] private void RpcStepUpGenerator(GameObject _generator, Color _col, string _tag)
    {
        _generator.GetComponent<Building>().SetUpBuilding(_col, _tag);
    }

    public void SpawnCaptureGenerator()
    {
        CmdSpawnCaptureGenerator(Player.localPlayer);
    }

    [Command] private void CmdSpawnCaptureGenerator(Player _player)
    {
        for (int i = 0; i < emptyGeneratorPositions.Length; i++)
        {
            Debug.Log("Spawn empty generator");
            // Capture generators are spawned with no owner connection, one at each fixed position,
            // so no client has authority over them.
            GameObject _generator = Instantiate(buildings[2], emptyGeneratorPositions[i], Quaternion.identity);
            SceneManager.MoveGameObjectToScene(_generator, SceneManager.GetSceneByName("Match " + _player.matchID));
            // Unlike the other spawns, the match id comes from the host player's matchID rather
            // than from this object's NetworkMatch.
            _generator.GetComponent<NetworkMatch>().matchId = _player.matchID.ToGuid();
            NetworkServer.Spawn(_generator);
        }
    }

    [TargetRpc]
    public void DestroyAllUnits()
    {

        foreach (Damageable dc in damageable)
        {
            if (dc.hasAuthority)
            {
                dc.CmdTakeDamage(99999);

            }
        }

    }
}
