using UnityEngine;

/// <summary>
/// A tutorial shown page by page: the prefab's messages, one a page, as a MultiMessagePopup shows them.
/// </summary>
public class TutorialPopup : MultiMessagePopup
{
}
