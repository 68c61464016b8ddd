/*
 * Menu that shows a shared activity spinner with its text and cancel callback while entered, and
 * hides it on exit. Init must run before OnEnter.
 */
using UnityEngine;

public class SpinnerMenu : Menu
{
    SharedActivityPopup spinner = new SharedActivityPopup();

    string text;
    System.Action onCancel;

    public void Init(string text, System.Action onCancel)
    {
        this.text = text;
        this.onCancel = onCancel;
    }

    public override void OnEnter()
    {
        spinner.Show(text, onCancel);
    }

    public override void OnExit()
    {
        spinner.Hide();
    }

    /// <summary>
    /// Back, context and next-menu input are overridden with empty bodies, so they do nothing while
    /// the spinner shows.
    /// </summary>
    protected override void DoBack()
    {
    }

    protected override void DoContextMenu()
    {
    }

    protected override void DoNextMenu()
    {
    }
}
