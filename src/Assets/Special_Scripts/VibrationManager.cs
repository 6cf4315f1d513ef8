/*
 * Drives rumble on an XInput gamepad from timers that any script can extend through static calls.
 * Each frame, Update picks the first connected pad, decides whether the player is currently using
 * it and counts down the low, super-low and high timers in unscaled time. Low or super-low turns
 * on the left motor and high turns on the right. The motors only run while the controller is the
 * active input; otherwise a connected pad is told to stop.
 */
using UnityEngine;
using XInputDotNetPure; // Required in C#

public class VibrationManager : MonoBehaviour
{
    bool playerIndexSet = false;
    PlayerIndex playerIndex;
    GamePadState state;
    GamePadState prevState;
    float leftMotor;
    float rightMotor;
    public static bool usingController = false;

    protected static float lowVibrateTime;
    protected static float highVibrateTime;
    protected static float superLowVibrateTime;
    
    protected bool handheldOn;
    protected bool controllerOn;
    
    protected bool lastUsedController;
    protected bool lastUsedHandheld = true;

    /// <summary>
    /// The timers are static and outlive any instance, so they are reset when the manager starts.
    /// </summary>
    private void Start()
    {
        lowVibrateTime = 0;
        highVibrateTime = 0;
        usingController = false;
    }

    /// <summary>
    /// Requests under 0.25 s are doubled and raised to at least 0.25 s, so 0.05 becomes 0.25 and
    /// 0.2 becomes 0.4. A request can lengthen a running timer but never shortens it.
    /// </summary>
    public static void Vibrate(bool amplitudeLow, float duration)
    {
        if (duration < 0.25f)
        {
            duration = Mathf.Max(0.25f, duration * 2);
        }
        if (amplitudeLow)
            lowVibrateTime = Mathf.Max(lowVibrateTime, duration);
        else
            highVibrateTime = Mathf.Max(highVibrateTime, duration);
    }

    /// <summary>
    /// Unlike Vibrate, this overwrites the timer, so a shorter call can cut a running super-low
    /// pulse short. It shares the left motor with the low timer.
    /// </summary>
    public static void VibrateSuperLow(float duration)
    {
        superLowVibrateTime = duration;
    }

    void FixedUpdate () {
        
    }

    /// <summary>
    /// Timers count down with unscaledDeltaTime, so rumble still ends while time is slowed or
    /// stopped.
    /// </summary>
    void Update()
    {
        usingController = CheckControllerState();

        if (lowVibrateTime > 0)
            lowVibrateTime -= Time.unscaledDeltaTime;
        if (superLowVibrateTime > 0)
            superLowVibrateTime -= Time.unscaledDeltaTime;
        if (highVibrateTime > 0)
            highVibrateTime -= Time.unscaledDeltaTime;

        leftMotor = 0;
        rightMotor = 0;

        if (lowVibrateTime > 0 || superLowVibrateTime > 0)
            leftMotor = 1;
        if (highVibrateTime > 0)
            rightMotor = 1;

        // When the keyboard is in use, a connected pad gets zero vibration so any running rumble
        // stops.
        if (usingController)
            GamePad.SetVibration(playerIndex, leftMotor, rightMotor);
        else if (playerIndexSet && state.IsConnected)
            GamePad.SetVibration(playerIndex, 0, 0);
    }

    /// <summary>
    /// Scans the four slots for a connected pad only while none is chosen or the chosen one was
    /// disconnected last frame, then shifts state into prevState and reads a fresh state. Once on
    /// the controller, input stays on it until a key goes down; the pad is then rechecked, and with
    /// nothing held on it the result flips to keyboard.
    /// </summary>
    protected bool CheckControllerState()
    {
        // Find a PlayerIndex, for a single player game
        // Will find the first controller that is connected ans use it
        if (!playerIndexSet || !prevState.IsConnected)
        {
            for (int i = 0; i < 4; ++i)
            {
                PlayerIndex testPlayerIndex = (PlayerIndex)i;
                GamePadState testState = GamePad.GetState(testPlayerIndex);
                if (testState.IsConnected)
                {
                    playerIndex = testPlayerIndex;
                    playerIndexSet = true;
                    break;
                }
            }
        }

        prevState = state;
        state = GamePad.GetState(playerIndex);

        if (!usingController)
        {
            //check controller inputs
            return GetAnyControllerKeys();
        } else
        {
            //check if player touches keyboard and stop the controller vibration
            if (Input.anyKeyDown) return GetAnyControllerKeys(); //only for keyboard

            return usingController;
        }
    }

    /// <summary>
    /// True if the pad is connected and any trigger, d-pad direction, menu button, stick click,
    /// shoulder or face button is held, or any stick axis passes 0.1 in magnitude, which acts as a
    /// dead zone.
    /// </summary>
    protected bool GetAnyControllerKeys()
    {
        if (!state.IsConnected)
        {
            return false;
        }

        if (state.Triggers.Left != 0 || state.Triggers.Right != 0)
            return true;
        if (state.DPad.Up == ButtonState.Pressed || state.DPad.Right == ButtonState.Pressed || state.DPad.Down == ButtonState.Pressed || state.DPad.Left == ButtonState.Pressed)
            return true;
        if (state.Buttons.Start == ButtonState.Pressed || state.Buttons.Back == ButtonState.Pressed || state.Buttons.Guide == ButtonState.Pressed)
            return true;
        if (state.Buttons.LeftStick == ButtonState.Pressed || state.Buttons.RightStick == ButtonState.Pressed || state.Buttons.LeftShoulder == ButtonState.Pressed || state.Buttons.RightShoulder == ButtonState.Pressed)
            return true;
        if (state.Buttons.A == ButtonState.Pressed || state.Buttons.B == ButtonState.Pressed || state.Buttons.X == ButtonState.Pressed || state.Buttons.Y == ButtonState.Pressed)
            return true;
        if (Mathf.Abs(state.ThumbSticks.Left.X) > 0.1f || Mathf.Abs(state.ThumbSticks.Left.Y) > 0.1f || Mathf.Abs(state.ThumbSticks.Right.X) > 0.1f || Mathf.Abs(state.ThumbSticks.Right.Y) > 0.1f)
            return true;
        
        return false;
    }
}
