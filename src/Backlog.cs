using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Keeps the lines said so far, in order, and shows them in its text.
/// </summary>
public class Backlog : MonoBehaviour
{
    public TextMeshProUGUI backlogText;

    private List<string> _entries = new List<string>();

    public void AddBacklogEntry(string name, string content)
    {
        _entries.Add(name == string.Empty ? content : name + ": " + content);
        backlogText.text = string.Join("\n", _entries);
    }
}
