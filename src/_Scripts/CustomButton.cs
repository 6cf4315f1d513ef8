using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button driven from the keys by the GUI managers: they set its state and invoke its action, which is its own
/// onClick (wired in the scene to the method the button runs).
/// </summary>
public class CustomButton : Button
{
    /// <summary>
    /// The states the GUI managers set.
    /// </summary>
    public enum State { Normal, Highlighted, Pressed }

    /// <summary>
    /// The current state.
    /// </summary>
    public State buttonState;

    /// <summary>
    /// The GameObject that holds the label's Text.
    /// </summary>
    public GameObject text;

    /// <summary>
    /// The action run when the button is submitted.
    /// </summary>
    public UnityAction action;

    /// <summary>
    /// The button takes its own onClick as its action.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        action = onClick.Invoke;
    }

    /// <summary>
    /// Sets and shows the normal state.
    /// </summary>
    public void SetNormalState()
    {
        buttonState = State.Normal;
        DoStateTransition(SelectionState.Normal, true);
    }

    /// <summary>
    /// Sets and shows the highlighted state.
    /// </summary>
    public void SetHighlightedState()
    {
        buttonState = State.Highlighted;
        DoStateTransition(SelectionState.Highlighted, true);
    }

    /// <summary>
    /// Sets and shows the pressed state.
    /// </summary>
    public void SetPressedState()
    {
        buttonState = State.Pressed;
        DoStateTransition(SelectionState.Pressed, true);
    }
}
