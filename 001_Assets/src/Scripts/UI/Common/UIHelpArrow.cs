/*
 * Shows or hides a child object named "Arrow" as a one-time hint for a menu button, using seen
 * flags kept in PrivateProfile under "helparrow" plus the arrow's id. Each time the component is
 * enabled, the arrow is shown only if its own flag is unset and every numeric id from 0 up to
 * ordering minus one is already seen; ignoreOrdering skips that second check. Clicking the bound
 * button while the flag is unset sets it and hides the arrow.
 */
using System;
using UnityEngine;

public class HelpArrow : MonoBehaviour
{
    static string seenId = "helparrow";
    [SerializeField] private MenuButton targetButton;
    /// <summary>
    /// Assigns clickListener rather than adding to it, so binding replaces any listener already on
    /// the new button, and the previous button's listener is cleared.
    /// </summary>
    public void SetTargetButton(MenuButton target)
    {
        if (targetButton != null)
        {
            targetButton.clickListener = null;
        }
        
        targetButton = target;

        if (targetButton != null)
        {
            targetButton.clickListener = OnTargetButtonClicked;
        }
    }

    /// smaller numbers are shown FIRST
    public int ordering;
    public bool ignoreOrdering;

    public string id;

    GameObject m_theArrow;
    public GameObject theArrow
    {
        get
        {
            if (m_theArrow == null)
            {
                var child = transform.Find("Arrow");
                m_theArrow = (child != null) ? child.gameObject : null;
            }
            return m_theArrow;
        }
    }
    
    void Awake()
    {
        if (ordering < 0)
        {
            Debug.LogError("UI Help Arrows must have positive ordering: " + ordering + " (on " + transform.parent.gameObject.name + ")");
        }
        if (ignoreOrdering)
            ordering = -ordering;
        
        if (String.IsNullOrEmpty(id))
        {
            id = ordering.ToString();
        }
    }

    void Start()
    {
        SetTargetButton(targetButton);
    }

    void OnEnable()
    {
        EnableInTurn();
    }

    void DisableIfSeen()
    {
        if (IsSeen(id))
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    void EnableInTurn()
    {
        if ((ignoreOrdering || IsAllSeen(ordering - 1)) && !IsSeen(id))
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Walks ids from upTo down to 0, so ordering 3 needs "0", "1" and "2" seen; ordering 0 gives
    /// upTo -1, so it returns true at once.
    /// </summary>
    static bool IsAllSeen(int upTo)
    {
        for (int i = upTo; i >= 0; i--)
        {
            if (!IsSeen(i.ToString()))
            {
                return false;
            }
        }
        return true;
    }

    void OnTargetButtonClicked(MenuButton button)
    {
        if (!IsSeen(id))
        {
            MarkAsSeen();
            Hide();
        }
    }

    static bool IsSeen(string id)
    {
        return PrivateProfile.instance.HasSeen(seenId + id);
    }
    void MarkAsSeen()
    {
        PrivateProfile.instance.DidSee(seenId + id);
    }

    private void Show()
    {
        if (theArrow != null)
        {
            theArrow.SetActive(true);
        }
    }

    private void Hide()
    {
        if (theArrow != null)
        {
            theArrow.SetActive(false);
        }
    }
}
