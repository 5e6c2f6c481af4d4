/*
 * Clears the EventSystem selection each time this button is clicked, so it doesn't stay selected
 * afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnselectButton : MonoBehaviour
{
    private Button button;

    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(Unselect);
    }

    void Unselect()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }
}
