using UnityEngine;

/// <summary>
/// A button with an up and a down look. Pressing does not toggle it: its owner sets the state.
/// </summary>
public class UIDualStateButton : UIButton {

    public enum State {
        Up,
        Down
    }

    private State currentState = State.Up;

    /// <summary>
    /// Down grows the button by 0.1 and shows the down sprite in gray; Up undoes it. Setting the
    /// state it already has changes nothing.
    /// </summary>
    public virtual void SetState(State state) {
        if (state == currentState) {
            return;
        }
        currentState = state;

        if (state == State.Down) {
            transform.localScale = new Vector3(transform.localScale.x + 0.1f, transform.localScale.y + 0.1f, 1f);
            SetSpriteColor(downSprite, Color.gray);
        }
        else {
            transform.localScale = new Vector3(transform.localScale.x - 0.1f, transform.localScale.y - 0.1f, 1f);
            SetSpriteColor(upSprite, Color.white);
        }
    }
}
