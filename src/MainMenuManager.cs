using FishNet;
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    private static int lobbyCount; //1 for the player who hosts, 2 for the player who joins

    public static int GetLobbyCount()
    {
        return lobbyCount;
    }

    public void Host()
    {
        lobbyCount = 1;
        InstanceFinder.ServerManager.StartConnection();
        InstanceFinder.ClientManager.StartConnection();
    }

    public void Join()
    {
        lobbyCount = 2;
        InstanceFinder.ClientManager.StartConnection();
    }
}
