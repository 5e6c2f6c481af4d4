/*
 * Exposes one TextMeshPro label through static SetText; the instance that ran Awake most recently
 * receives all calls.
 */
using UnityEngine;
using TMPro;

public class PromptHandler : MonoBehaviour
{
    TextMeshProUGUI prompt;

    static PromptHandler current;

    void Awake() 
    {
        prompt = GetComponent<TextMeshProUGUI>();
        prompt.text = "";

        current = this;
    }

    public static void SetText(string prompt) 
    {
        current.prompt.text = prompt;
    }
}
