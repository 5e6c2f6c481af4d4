using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public struct Prompt
{
  public string promptText;
  public float promptTime;
  public Color color;

  public Prompt(string text, float time, Color color)
  {
    promptText = text;
    promptTime = time;
    this.color = color;
  }
}
/// <summary>
/// This is being used as a global message queue for displaying messages to the user.
/// </summary>
public class MessageHandler : MonoBehaviour
{
  TextMeshProUGUI text;
  Queue<Prompt> messageQueue = new Queue<Prompt>();
  bool isDisplayingMessage = false;
  static MessageHandler current;

  void Start()
  {
    text = GetComponent<TextMeshProUGUI>();
    current = this;
  }

  /// <summary>
  /// With overwrite set and a message showing, pending messages are dropped and the new one waits
  /// for the current one to end; the showing message is not cut short.
  /// </summary>
  public static void EnqueueMessage(string message, float duration, Color color, bool overwrite = false)
  {
    //This happens usually when we are trying to CloseTheBox in some particular enviroments where 
    // there is no message manager.
    if (current == null)
      return;

    // Without overwrite, a message already showing makes this call only queue, and the running
    // coroutine picks it up when done.
    if (current.isDisplayingMessage
    && overwrite)
    {
      // Contingency just in case the rare case where the user manages to exit before
      // a message is truly closed.
      current.messageQueue.Clear();
      current.messageQueue.Enqueue(new Prompt(message, duration, color));
      return;
    }
    current.messageQueue.Enqueue(new Prompt(message, duration, color));
    current.TryDisplayNextMessage();
  }

  void TryDisplayNextMessage()
  {
    if (!isDisplayingMessage && messageQueue.Count > 0)
    {
      StartCoroutine(DisplayMessage());
    }
  }

  IEnumerator DisplayMessage()
  {
    // The flag is set before the wait so calls arriving meanwhile queue instead of starting a
    // second coroutine.
    isDisplayingMessage = true;
    Prompt prompt = messageQueue.Dequeue();
    text.color = prompt.color;
    text.text = prompt.promptText;
    yield return new WaitForSeconds(prompt.promptTime);
    text.text = "";
    text.color = Color.white;
    isDisplayingMessage = false;
    // Chains to the next queued prompt; an empty queue ends the chain here.
    TryDisplayNextMessage();
  }
}
