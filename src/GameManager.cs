/*
 * Runs the turn flow of a networked board game in which two players take turns to select, move,
 * spawn and battle pieces on tiles. Clients feed tile clicks into the static TileAction, which
 * selects a piece, moves it, spawns one or starts a battle, and sends the change to the server
 * through RPCs that broadcast to every observer. The game state lives in a SyncVar: ChangeState
 * runs each state's entry actions on the server, and OnStateChanged updates the status text. A
 * battle pushes the attacker's rigidbody, then holds the game in GameWaiting for a delay; when
 * that state ends, both pieces are put back at their saved poses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using TMPro;
using Unity.VisualScripting;

public class GameManager : NetworkBehaviour
{
    //Implements a Singleton
    private static GameManager instance;

    [SerializeField] private int movesPerTurn = 6; 
    [SerializeField] private int spawnsPerTurn = 2; 

    enum GameState
    {
        None,
        Player1Turn,
        Player2Turn,
        RoundEnd,
        GameEnd,
        GameWaiting
    }

    private TextMeshProUGUI gameStateText;
    private readonly SyncVar<GameState> _gameState = new(new SyncTypeSettings(1f));
    private GameObject _selected;
    private Tile _focused;
    /// <summary>
    /// Maps each tile that the selected piece can reach to the value from GetTileSpread that
    /// becomes the piece's remaining moves once it moves there.
    /// </summary>
    private Dictionary<Tile, int> _reachableTiles; 

    /// <summary>
    /// Remaining moves for each piece in the current turn. A new dictionary is made at the start of
    /// each player turn, and a piece gets its entry the first time it is selected.
    /// </summary>
    private Dictionary<GamePiece, int> _movesLeft = new Dictionary<GamePiece, int>();

    private List<GamePiece> _toRestore = new List<GamePiece>();
    private readonly SyncVar<int> _spawnsLeft = new(2);
    /// <summary>
    /// The player turn to return to after a battle delay, and the turn StartRoundEnd switches away
    /// from.
    /// </summary>
    private GameState _previousPlayerTurn = GameState.None;
    private bool host;
    void DoDelayAction(float delayTime)
    {
        ChangeState(GameState.GameWaiting);
        StartCoroutine(DelayAction(delayTime));
    }
    IEnumerator DelayAction(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // Writes the SyncVar directly instead of calling ChangeState, so the turn's start actions
        // don't run again and the spawns and move counts left are kept.
        _gameState.Value = _previousPlayerTurn;
    }
    private void Awake()
    {
        if (instance != null)
        {
            // This destroys only the duplicate component, not its GameObject.
            Destroy(this);
            return;
        }

        instance = this;
        instance._gameState.Value = GameState.None;

        instance._gameState.OnChange += instance.OnStateChanged;
    }

    void Start()
    {
        // Only the server starts the first turn, and the state reaches clients through the
        // SyncVar.
        if(InstanceFinder.IsServer){
            ChangeState(GameState.Player1Turn);
        }
    }

    public static void PlayerMoved(GamePiece piece, int movesLeft){
        instance.PlayerMovedServer(piece, movesLeft);
    }

    public static void PlayerSpawned(){
        instance.PlayerSpawnServer();
    }

    [ServerRpc(RequireOwnership = false)]
    void PlayerSpawnServer(){
        _spawnsLeft.Value--;
    }

    public static void EndTurn(){
        instance.EndTurnServer();
    }

    /// <summary>
    /// Going to RoundEnd at once switches to the other player's turn through StartRoundEnd.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void EndTurnServer(){
        instance.ChangeState(GameState.RoundEnd);
    }

    [ServerRpc(RequireOwnership = false)]
    private void PlayerMovedServer(GamePiece piece, int movesLeft){
        // A client has already written the same value to its own dictionary, and this call records
        // it on the server.
        _movesLeft[piece] = movesLeft;
    }

    void UnfocusTiles(){
        instance._focused = null;
        instance._selected = null;

        foreach(Tile tile in instance._reachableTiles.Keys){
            tile.DisableHighlight();
        }
        instance._reachableTiles.Clear();
        
    }

    public static void TileAction(Tile clickedTile)
    {
        GameObject occupied = clickedTile.GetOccupied();

        //Handle Unselection
        if (clickedTile == instance._focused)
        {
            // Clicking the focused tile again clears the selection and its highlights.
            instance.UnfocusTiles();
        }
        //Handle our initial selection
        else if (instance._selected == null)
        {
            if (occupied != null)
            {
                Debug.Log("Setup!");
                instance._selected = occupied;
                instance._focused = clickedTile; 
                GamePiece piece = occupied.GetComponent<GamePiece>();
                if(!instance._movesLeft.ContainsKey(piece)){
                    Debug.Log("here");
                    // The first selection in a turn sets the piece's full movement as its budget,
                    // both here and on the server.
                    instance._movesLeft[piece] = piece.GetMovement();
                    PlayerMoved(piece, piece.GetMovement());
                }
                Debug.Log(instance._movesLeft.ToCommaSeparatedString());

                // For example, a piece with 6 moves left highlights every tile GetTileSpread
                // returns for a spread of 6.
                Dictionary<Tile, int> moveableTiles = clickedTile.GetTileSpread(instance._movesLeft[piece]);


                foreach (Tile tile in moveableTiles.Keys)
                {
                    tile.EnableHighlight();
                }
                instance._reachableTiles = moveableTiles;
            }
            else{
                Debug.Log("spawns");
                Debug.Log("Spawns Left: " + instance._spawnsLeft.Value);
                // Clicking an empty tile with nothing selected spawns a piece, but only while the
                // turn's spawn count is above zero.
                if(instance._spawnsLeft.Value > 0){
                    clickedTile.SpawnAPiece();
                    PlayerSpawned();
                }
            }
        }
        //Handle executing our attempted action
        else if (occupied == null)
        {
            Debug.Log("Executed!");
            // Clicking an empty tile that is out of reach does nothing, and the selection stays.
            if (instance._reachableTiles.ContainsKey(clickedTile))
            {

                GamePiece piece = instance._selected.GetComponent<GamePiece>();

                instance.MoveRPC(instance._selected, clickedTile.transform, instance._focused, clickedTile);

                // The value stored for the destination tile becomes the piece's remaining moves.
                PlayerMoved(piece, instance._reachableTiles[clickedTile]);

                instance.UnfocusTiles();
            }
        } 
        else{
            GamePiece enemyPiece = occupied.GetComponent<GamePiece>();
            GamePiece playerPiece = instance._selected.GetComponent<GamePiece>();
            
            // Saving both poses before the battle lets OnStateChanged put the pieces back when the
            // GameWaiting state ends.
            instance._toRestore = new List<GamePiece>(){playerPiece, enemyPiece};

            enemyPiece.SaveOrigin();
            playerPiece.SaveOrigin();

            instance.BattleServer(instance._selected, occupied);
        }
    }

    #region Move RPC
        [ServerRpc(RequireOwnership = false)]
        void MoveRPC(GameObject toMove, Transform location, Tile oldTile, Tile newTile){
            MoveObserver(toMove, location, oldTile, newTile);
        }

        [ObserversRpc]
        void MoveObserver(GameObject toMove, Transform location, Tile oldTile, Tile newTile){
            Debug.Log("Sucess?");

            // Each observer places the piece at the tile's position plus a fixed offset and moves
            // the occupancy from the old tile to the new one.
            toMove.transform.position = location.position + new Vector3(1,1,0.25f);
            newTile.occupied = toMove;
            oldTile.occupied = null;
        }

        [ServerRpc(RequireOwnership = false)]
        void MoveRPC(GamePiece toMove, Vector3 pos, Quaternion quat){
            MoveObserver(toMove, pos, quat);
        }

        [ObserversRpc]
        private void MoveObserver(GamePiece toMove, Vector3 pos, Quaternion quat)
        {
            Debug.Log("Sucess?");
            toMove.transform.rotation = quat;
            toMove.transform.position = pos;
        }

    #endregion

    #region Battle RPC

    [ServerRpc(RequireOwnership = false)]
    private void BattleServer(GameObject attacker, GameObject toAttack){
        // Random.Range with floats includes both ends, so the force is between 10 and 1000.
        float force = UnityEngine.Random.Range(1f, 100f) * 10;

        Debug.Log(force);
        BattleObserver(attacker, toAttack, force);
        // The battle puts the game into GameWaiting for 3 seconds, then returns to the turn that
        // was saved.
        DoDelayAction(3);
    }

    [ObserversRpc]
    private void BattleObserver(GameObject attacker, GameObject toAttack, float force){
        Rigidbody toHit = attacker.GetComponent<Rigidbody>();
        // A unit vector from the attacker to its target, scaled by the force. For example, a force
        // of 500 with the target 2 units away along x gives (500, 0, 0).
        Vector3 direction = Vector3.Normalize(toAttack.transform.position - attacker.transform.position) * force;

        Debug.Log(direction);
        Debug.DrawRay(attacker.transform.position, direction, Color.green, 4, false);
        toHit.AddForce(direction);
    }
    #endregion

    public static bool IsMyTurn(int playerID){
        // Returns true only for ID 1 during Player1Turn or ID 2 during Player2Turn, and false for
        // any other ID.
        return (playerID == 1 && instance._gameState.Value == GameState.Player1Turn ||
            playerID == 2 && instance._gameState.Value == GameState.Player2Turn);
    }

    private void ChangeState(GameState newState)
    {
        // The old state is captured before it is overwritten, so StartRoundWait can record which
        // turn was interrupted.
        GameState oldState = _gameState.Value;
        _gameState.Value = newState;

        switch (newState)
        {
            case GameState.None:
                break;
            case GameState.Player1Turn:
                StartPlayer1Turn();
                break;
            case GameState.Player2Turn:
                StartPlayer2Turn();
                break;
            case GameState.RoundEnd:
                StartRoundEnd();
                break;
            case GameState.GameEnd:
                break;
            case GameState.GameWaiting:
                StartRoundWait(oldState);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        }
    }

    #region Start Actions

    void StartPlayer1Turn()
    {
        _spawnsLeft.Value = spawnsPerTurn;
        _movesLeft = new Dictionary<GamePiece, int>();
        _previousPlayerTurn = GameState.Player1Turn;
    }

    void StartPlayer2Turn()
    {
        _spawnsLeft.Value = spawnsPerTurn;
        _movesLeft = new Dictionary<GamePiece, int>();
        _previousPlayerTurn = GameState.Player2Turn;
    }
    void StartRoundEnd()
    {
        // With no turn recorded yet (None), no switch happens and the state stays RoundEnd.
        switch (_previousPlayerTurn)
        {
            case GameState.Player1Turn:
                ChangeState(GameState.Player2Turn);
                break;
            case GameState.Player2Turn:
                ChangeState(GameState.Player1Turn);
                break;
        }
    }

    void StartRoundWait(GameState old)
    {
        // If a second battle starts during the wait, this keeps the saved turn from being
        // overwritten with GameWaiting, so the delay still ends in a player's turn.
        if (old != GameState.GameWaiting)
        {
            _previousPlayerTurn = old;
        }
    }
    #endregion

    #region Setup

    public static void SetGameText(TextMeshProUGUI text)
    {
        instance.gameStateText = text;
    }

    #endregion
    #region State

    private void OnStateChanged(GameState oldState, GameState newState, bool asServer)
    {
        // The text is updated only after SetGameText has supplied it, but the restore below runs
        // either way.
        if (gameStateText != null)
        {
            switch (newState)
            {
                case GameState.None:
                    Debug.Log("None");
                    break;
                case GameState.Player1Turn:
                    gameStateText.SetText("Player 1 turn");
                    break;
                case GameState.Player2Turn:
                    gameStateText.SetText("Player 2 turn");
                    break;
                case GameState.RoundEnd:
                    gameStateText.SetText("Round ended");
                    break;
                case GameState.GameEnd:
                    Debug.Log("Game ended");
                    break;
                case GameState.GameWaiting:
                    gameStateText.SetText("ATTACKING!");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }
        }

        // Leaving GameWaiting sends each saved piece back to its pre-battle pose, clears the list,
        // and stops the delay coroutine that may still be pending.
        if(oldState == GameState.GameWaiting)
        {
            foreach(GamePiece piece in _toRestore)
            {
                Debug.Log("Restoring " + piece.name);
                MoveRPC(piece, piece.GetOriginPosition(), piece.GetOriginRotation());
            }
            _toRestore.Clear();
            StopAllCoroutines();

        }
    
    }
    #endregion
}
