/*
 * Gives GameManager its state text as soon as this object wakes, and on the server generates the
 * board when Start arrives. Static helpers spawn an object on the network and report whose turn it
 * is.
 */
using FishNet;
using FishNet.Object;
using TMPro;
using UnityEngine;

public class BootstrapNetworkManager : NetworkBehaviour
{
    [SerializeField] private Board board;
    [SerializeField] private TextMeshProUGUI gameStateText;

    public override void Awake()
    {
        GameManager.SetGameText(gameStateText); //Before GameManager.Start sets the first turn
    }

    private void Start()
    {
        if (InstanceFinder.IsServer)
        {
            board.GenerateBoard();
        }
    }

    public static void SpawnObj(GameObject obj)
    {
        InstanceFinder.ServerManager.Spawn(obj);
    }

    public static int getTurn()
    {
        // Tries seat 1, then seat 2, and gives 0 if GameManager says neither has the turn.
        for (int playerID = 1; playerID <= 2; playerID++)
        {
            if (GameManager.IsMyTurn(playerID))
            {
                return playerID;
            }
        }
        return 0;
    }
}
