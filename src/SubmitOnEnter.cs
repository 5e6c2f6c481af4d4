/*
 * Limits a TextMeshPro input field to at most three uppercase letters and raises onSubmit when the
 * field is submitted.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Video;
using System.Linq;

public class SubmitOnEnter : MonoBehaviour
{
    public TMP_InputField inputField;
    public UnityEvent onSubmit;

    void Start()
    {
        inputField.onSubmit.AddListener(OnSubmit);
        inputField.onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(string text)
    {
        // For example, "ab1cd" becomes "ABCD" after filtering and upper-casing, then "ABC" after
        // truncation.
        string filteredText = new (text.Where(char.IsLetter).ToArray());
        filteredText = filteredText.ToUpper();

        if (filteredText.Length > 3)
        {
            filteredText = filteredText.Substring(0, 3);
        }

        // Setting the text fires onValueChanged again, but that pass finds the text already
        // filtered and stops here, so there is no loop.
        if (inputField.text != filteredText)
        {
            int caretPos = inputField.caretPosition;
            inputField.text = filteredText;
            // The caret is clamped because removed characters can leave it past the new end.
            inputField.caretPosition = Mathf.Min(caretPos, filteredText.Length);
        }
    }

    void OnSubmit(string input)
    {
        onSubmit.Invoke();
    }
}
