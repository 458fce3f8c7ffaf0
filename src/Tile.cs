/*
 * Networked board cell that records its neighbours by direction, shows a hover highlight and a
 * sprite picked by an integer type, and spawns and pushes a game piece through server and observer
 * RPCs. A link set with SetAdjacency passes through ServerAdj into ObserverAdj, which can also
 * register the reverse link. Mouse input is gated by IsTurn. GetTileSpread and GetTileLine recurse
 * over adjacents and fill one shared dictionary of reachable tiles.
 */
using System.Collections.Generic;
using UnityEngine;
using FishNet.Object;
using FishNet.Managing;
using FishNet.Connection;

public class Tile : NetworkBehaviour
{
    [SerializeField] public string name = "nuffin";

    /// <summary>
    /// Keyed by direction string, so the Add in ObserverAdj throws if the same direction is set
    /// twice.
    /// </summary>
    private Dictionary<string, Tile> adjacents; //current tiles incomming adjecences

    [SerializeField] public GameObject _highlight;
    private bool canHighlight=true;

    [SerializeField] public List<Sprite> sprites;
    public GameObject occupied;
    [SerializeField] public GameObject gamePiece_w;
    [SerializeField] public GameObject gamePiece_b;

    private bool clicked =false;

    /// <summary>
    /// Maps each of the six direction keys to its opposite, so a link under "R" gets its reverse
    /// under "L".
    /// </summary>
    readonly Dictionary<string, string> FaceFlip = new Dictionary<string, string>
    {
        { "NR", "SL" },
        { "R", "L" },
        { "SR", "NL" },
        { "SL", "NR" },
        { "L", "R" },
        { "NL", "SR" },
    };

    public override void Awake()

    { base.Awake();
    // Created here so the dictionary exists before any adjacency call or spread query uses it.
    adjacents = new Dictionary<string, Tile>();
    }
    private bool IsTurn()
    {
        if (GameManager.IsMyTurn(MainMenuManager.GetLobbyCount()))
        {
            return true;
        }

        return false;
    }

    public void SetAdjacency(string dir, Tile tile, bool doubleSided)
    {
        ServerAdj(dir, tile, doubleSided);
    }

    private void ServerAdj(string dir, Tile tile, bool doubled)

    { 
        ObserverAdj(dir, tile, doubled);
    }

    [ObserversRpc] //this is what each of the clientside stuff does
    private void ObserverAdj(string dir, Tile tile, bool doubleSided)
    {
        adjacents.Add(dir, tile);
        if (doubleSided)
        {
            // The reverse link passes doubleSided false so the neighbour does not link back again.
            // A direction outside the six keys throws KeyNotFoundException.
            string oppDir = FaceFlip[dir];
            tile.SetAdjacency(oppDir, this, false);
        }
    }
    void OnMouseDown() {
      
        if(!IsTurn()){
            return;
        }
        GameManager.TileAction(this);
    }
       
        public void  SpawnAPiece(){
        
            Vector3 newPos = PiecePosition();
            SpawnRPC(gamePiece_w, newPos, LocalConnection);
        }

        private Vector3 PiecePosition()
        {
            // Offset from the tile, so a tile at (2, 0, 0) gives (3, 1, 0.25).
            return new Vector3(1.0F, 1.0F, 0.25F) + transform.position;
        }

         /// <summary>
         /// RequireOwnership=false lets any client ask the server to spawn a piece on this tile.
         /// </summary>
         [ServerRpc(RequireOwnership=false)]
        private void SpawnRPC(GameObject piecePrefab, Vector3 position, NetworkConnection conn = null)
    {   //called from clients manges from server
        Debug.Log($"COnnection: {conn.ClientId}");
        // the piece and its place on this tile are taken from the server's own copy of the tile
        GameObject spawnedPiece = Instantiate(gamePiece_w, PiecePosition(), Quaternion.identity);
        spawnedPiece.name="Pawn 1"+Time.timeAsDouble.ToString();
        spawnedPiece.GetComponent<GamePiece>().RandomizeMovement(1f,10f);

        occupied = spawnedPiece;
        // After the server spawns the object, ClickObserve has observers store it as occupied and
        // activate it.
        ServerManager.Spawn(spawnedPiece); //tell clients ive spawned
        ClickObserve(spawnedPiece);
    
    }

/// <summary>
/// The server makes the occupied piece's Rigidbody non-kinematic, and then observers apply an
/// upward force of 100 to it, so occupied must be set.
/// </summary>
[ServerRpc(RequireOwnership=false)]

    void MoveRPC(){
        occupied.GetComponent<Rigidbody>().isKinematic = false;  

    MoveObserver();
     

    }

    [ObserversRpc]
     void MoveObserver(){
       
        occupied.GetComponent<Rigidbody>().AddForce(0.0F, 100.0F, 0.0F);

    }
    [ObserversRpc]
    void ClickObserve(GameObject myPiece){
        occupied=myPiece;
       myPiece.SetActive(true);
    }

    void OnMouseEnter() {
        if (IsTurn())
        {
            _highlight.SetActive(true);
        }
        
    }

    private void OnMouseExit()
    {
        // While EnableHighlight has pinned the highlight, leaving the tile keeps it shown until
        // DisableHighlight.
        if (canHighlight)
        {
            _highlight.SetActive(false);
        }
    
    }

    public void EnableHighlight()
    {
        canHighlight = false;
        _highlight.SetActive(true);
    }

    public void DisableHighlight()
    {
        canHighlight = true;
        _highlight.SetActive(false);
    }

    private int type;
    

    public void SetType(int type)
    {
        this.type = type;
        // type indexes sprites, so it must fall within the list's range.
        GetComponentInChildren<SpriteRenderer>().sprite = sprites[type];
    }
    public int GetType()
    {
        return this.type;
    }
    public GameObject GetOccupied()
    {
        return occupied;
    }
    /// <summary>
    /// With count 2, each neighbour of non-zero type gets 1, and GetTileLine gives their neighbours
    /// 0 and stops. A tile is visited again only when reached with a larger remaining count, and
    /// the start tile itself can appear with 0.
    /// </summary>
    public Dictionary<Tile, int> GetTileSpread(int count)
    {
        
        Dictionary<Tile,int> output = new Dictionary<Tile, int>();
        if (count > 0)
        {
            foreach (Tile adjacent in adjacents.Values)
            {
                if (adjacent.GetType() != 0 && (!output.ContainsKey(adjacent) || output[adjacent] < count - 1))
                {
                    output[adjacent] = count - 1;
                    adjacent.GetTileLine(output, count - 1);
                }
            }
        }
        return output;
    } 
    public void GetTileLine(Dictionary<Tile, int> output, int count)
    {


        
        if (count > 0)
        {
            foreach (Tile adjacent in adjacents.Values)
            {
                if ((!output.ContainsKey(adjacent) || output[adjacent] < count - 1)&&adjacent.GetType() != 0)
                {
                    output[adjacent] = count - 1;
                    adjacent.GetTileLine(output, count - 1);
                }
            }
        }
    }

}
