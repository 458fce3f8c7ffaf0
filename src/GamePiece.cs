/*
 * Holds a piece's team, its movement range for a turn and a saved pose that the game manager uses
 * to put the piece back after a battle.
 */
using FishNet.Object;
using GameKit.Dependencies.Utilities;
using UnityEngine;


public class GamePiece : NetworkBehaviour
{
    public int playerTeam;
    [SerializeField] private int max_movement = 6;
    private Vector3 _originPos = Vector3.zero;
    private Quaternion _originRot = Quaternion.identity;

    private GamePiece _collided;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        

    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        // A hit faster than 5 on another piece, during the turn that IsMyTurn matches for the
        // lobby count, copies that piece's saved position into this one's and flips it upside
        // down.
        if (collisionInfo.relativeVelocity.magnitude > 5 && collisionInfo.gameObject.TryGetComponent(out _collided) && GameManager.IsMyTurn(MainMenuManager.GetLobbyCount()))
        {
            _originPos = _collided.GetOriginPosition();
            _collided.transform.rotation = Quaternion.Euler(180, 0, 0);
        }
    }

    public int RandomizeMovement(float min, float max){
        // Flooring a float from an inclusive range, for example (1, 7), gives 1 to 6, and 7 only
        // when the draw is exactly 7.
        int rand = (int)System.Math.Floor(Random.Range(min, max));
        max_movement = rand;
        Debug.Log(rand);
        return rand;
    }

    public int GetMovement()
    {
        return max_movement;
    }

    public void SaveOrigin(){
        // The pose saved here is the one returned by the getters below.
        _originRot = transform.GetRotation(false);
        _originPos = transform.GetPosition(false);
    }

    public Quaternion GetOriginRotation(){
        return _originRot;
    }

    public Vector3 GetOriginPosition(){
        return _originPos;
    }
}
