/*
 * Shows a message and reports the answer: ShowTextBox stores the callback, and AnswerYes or
 * AnswerNo hides the box and calls it with true or false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class YesNoBox : MonoBehaviour
{
    public Text text = null;

    private Action<bool> onReply = null;

    public void ShowTextBox(string message, Action<bool> onReply)
    {
        gameObject.SetActive(true);
        text.text = message;
        this.onReply = onReply;
    }

    public void AnswerYes()
    {
        gameObject.SetActive(false);
        if (onReply != null) { onReply(true); }
    }

    public void AnswerNo()
    {
        gameObject.SetActive(false);
        if (onReply != null) { onReply(false); }
    }
}
