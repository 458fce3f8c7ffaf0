/*
 * Activates one of two camera objects at start: the first when the lobby count is exactly one,
 * otherwise the second.
 */
using UnityEngine;

public class CameraSwitch : MonoBehaviour
{
    [SerializeField] private GameObject cam1;
    [SerializeField] private GameObject cam2;

    void Start()
    {
        if (MainMenuManager.GetLobbyCount() == 1)
        {
            cam1.SetActive(true);
        }
        else
        {
            cam2.SetActive(true);
        }
    }

    void Update()
    {

    }
}
