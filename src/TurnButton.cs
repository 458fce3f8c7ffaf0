/*
 * Clickable object that ends the turn on click and shows its highlight on hover only when the turn
 * number equals the lobby count.
 */
using UnityEngine;

public class TurnButton : MonoBehaviour
{
    [SerializeField] private GameObject _highlight;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    void OnMouseDown() {

        GameManager.EndTurn();
    }
    void OnMouseEnter()
    {
        if (BootstrapNetworkManager.getTurn() == MainMenuManager.GetLobbyCount())     
            _highlight.gameObject.SetActive(true);
    }

    void OnMouseExit()
    {
        _highlight.gameObject.SetActive(false);
    }
}
