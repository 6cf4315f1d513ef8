using System.Collections;
using UnityEngine;

/// <summary>
/// A class that defines the behavior of the camera's movement.
/// </summary>
public class CameraFollow : MonoBehaviour
{
	public enum ScreenShake { Left, Right, Up, Down, Horizontal, Vertical, All }
	public delegate void OnScreenChange(Vector2 oldPos, Vector2 newPos);
	public static event OnScreenChange ScreenChange;
	// The screen dimensions and the horizontal transition time.
	public float screenX = 240;
	public float screenY = 160;
	public float transitionTimeX = 1.5f;
	private float transitionTimeY;
	public Transform playerFollowFront;
	public Transform playerFollowBack;
	public Player player;
	// The camera's bounds.
	public float targetFrontX;
	public float targetBackX;
	public float targetY;
	[HideInInspector]
	public bool transitionStarted = false;
	protected static float shakeRightTime = 0f;
	protected static float shakeUpTime = 0f;
	protected static float shakeDownTime = 0f;
	protected static float shakeHorizontalTime = 0f;
	protected static float shakeVerticalTime = 0f;
	protected static float shakeAllTime = 0f;
	protected const float shakeStepValue = 0.08f;
	protected static float shakeLeftTime = 0f;
	protected static float shakeStepTime;
	protected bool shakeDirty = false;
	protected float previousHorizontalOffset;
	protected float previousVerticalOffset;
	protected float targetX;
	protected float absCamX;



	void Awake()
	{
		// Vertical pans take time in proportion to the screen height so both axes move at the same
		// speed; with 1.5, 240 and 160 this gives 1.0 second.
		transitionTimeY = transitionTimeX * screenY / screenX;
		// The shake timers are static and shared, so they are cleared here to stop values left
		// from an earlier instance from starting a shake.
		shakeLeftTime = 0f;
		shakeRightTime = 0f;
		shakeUpTime = 0f;
		shakeDownTime = 0f;
		shakeHorizontalTime = 0f;
		shakeVerticalTime = 0f;
		shakeAllTime = 0f;
		shakeStepTime = shakeStepValue;
	}



	IEnumerator Start()
	{
		// Prevent camera transitions while the initial coroutine executes.
		transitionStarted = true;
		// Update skips TrackPlayer while transitionStarted is true, first for three frames and
		// then until the GUI stops blocking.
		for (int i = 0; i < 3; i++)
			yield return null;
		
		StartCoroutine(CheckShake());
		while (GUIManager.Instance.blockGui)
			yield return null;
		
		transitionStarted = false;

		// Force initial placement.
		TrackPlayer(true);

		// On the first placement, listeners receive (-1, -1) as the old position.
		if (ScreenChange != null)
			ScreenChange(new Vector2(-1, -1), new Vector2(transform.position.x, transform.position.y));
	}



	void Update()
	{
		if (!transitionStarted && !player.isDying)
			TrackPlayer();
	}
	


	/// <summary>
	/// Floor division: C# integer division rounds toward zero, so one is subtracted when the signs
	/// differ and there is a remainder. Both operands are cut to int first. Example: a=-50, b=240
	/// gives -1, not 0.
	/// </summary>
	protected int NegativeFloatDiv(float a, float b)
	{
		return (a * b >= 0 || a % b == 0) ? (int)a / (int)b : (int)a / (int)b - 1;
	}



	public void TrackPlayer(bool snap = false)
	{
		// The target is a round number depending on the screen size.
		targetFrontX = NegativeFloatDiv(playerFollowFront.transform.position.x + screenX / 2, screenX) * screenX;
		targetY = NegativeFloatDiv(playerFollowFront.transform.position.y + screenY / 2, screenY) * screenY;
		targetBackX = NegativeFloatDiv(playerFollowBack.transform.position.x + screenX / 2, screenX) * screenX;

		// Lerp from current position to target, or set straight to target, depending on the situation.
		if (Mathf.Abs(targetFrontX - transform.position.x) > 5f && Mathf.Abs(targetBackX - transform.position.x) > 5f || Mathf.Abs(targetY - transform.position.y) > 5f)
		{
			if (snap)
				transform.position = new Vector3(targetBackX, targetY, transform.position.z);
			else
				StartCoroutine(TransitionCamera());
		}
	}



	protected IEnumerator TransitionCamera()
	{
		// Cause a slow motion effect.
		Time.timeScale = 0.00001f;
		transitionStarted = true;
		float passedTime = 0f;
		float originalPosX = transform.position.x;

		// Transition on the x axis.
		while (Mathf.Abs(targetBackX - transform.position.x) > 5f)
		{
			yield return null;
			// passedTime does not advance while the GUI is shown, so the pan pauses.
			if (!GUIManager.guiShown)
			{
				passedTime += Time.deltaTime / Time.timeScale;
				transform.position = new Vector3(Mathf.Lerp(originalPosX, targetBackX, passedTime / transitionTimeX), transform.position.y, transform.position.z);
			}
		}
		// The loop stops within 5 units, so the camera is snapped to the exact target.
		transform.position = new Vector3(targetBackX, transform.position.y, transform.position.z);

		// Transition on the y axis.
		passedTime = 0f;
		float originalPosY = transform.position.y;
		while (Mathf.Abs(targetY - transform.position.y) > 5f)
		{
			yield return null;
			if (!GUIManager.guiShown)
			{
				passedTime += Time.deltaTime / Time.timeScale;
				transform.position = new Vector3(transform.position.x, Mathf.Lerp(originalPosY, targetY, passedTime / transitionTimeY), transform.position.z);
			}
		}
		transform.position = new Vector3(transform.position.x, targetY, transform.position.z);
		Time.timeScale = 1;
		transitionStarted = false;

		// After the transition has finished, signal that the screen has entered its new position.
		if (ScreenChange != null)
			ScreenChange(new Vector2(originalPosX, originalPosY), new Vector2(targetBackX, targetY));
	}



	/// <summary>
	/// Causes a screen shake in the given direction.
	/// </summary>
	/// <param name="direction">The side of the screen where the shake begins.</param>
	public static void Shake(ScreenShake direction, float duration)
	{
		// Shake all directions.
		if (direction == ScreenShake.All)
			shakeAllTime = Mathf.Max(shakeAllTime, duration);
		
		// Shake horizontally.
		else if (direction == ScreenShake.Horizontal)
			shakeHorizontalTime = Mathf.Max(shakeHorizontalTime, duration);
		
		// Shake vertically.
		else if (direction == ScreenShake.Vertical)
		{
			shakeVerticalTime = Mathf.Max(shakeVerticalTime, duration);
			// A vertical shake cancels any pending horizontal shake.
			shakeHorizontalTime = 0;
		}
		
		// Shake in a single direction.
		else
		{
			// Only one single-direction shake is kept; the other three are cleared.
			shakeLeftTime = (direction == ScreenShake.Left) ? Mathf.Max(shakeLeftTime, duration) : 0f;
			shakeRightTime = (direction == ScreenShake.Right) ? Mathf.Max(shakeRightTime, duration) : 0f;
			shakeUpTime = (direction == ScreenShake.Up) ? Mathf.Max(shakeUpTime, duration) : 0f;
			shakeDownTime = (direction == ScreenShake.Down) ? Mathf.Max(shakeDownTime, duration) : 0f;
			// Execute the first shake immediately.
			shakeStepTime = 0;
		}
	}



	/// <summary>
	/// Places the camera off its center slightly, setting off a shake effect.
	/// </summary>
	/// <param name="left">Start the shake on the left side.</param>
	/// <param name="right">Start the shake on the right side.</param>
	/// <param name="up">Start the shake from the bottom.</param>
	/// <param name="down">Start the shake from the top.</param>
	protected void DoShake(bool left, bool right, bool up, bool down)
	{
		if (transitionStarted)
			return;

		// Left or right.
		float offsetX = 1f;
		// Left only gives -2 and right only gives +2. With both set, Mathf.Sign(0) is 1, so the
		// offset alternates between -1 and 0 on successive steps.
		if (left)
			offsetX = right ? (Mathf.Sign(offsetX) == Mathf.Sign(previousHorizontalOffset) ? -offsetX : 0f) : (-2f) * offsetX;
		else
			offsetX = right ? 2 * offsetX : 0f;
		
		// Up or down.
		float offsetY = 1f;
		if (down)
			offsetY = up ? (Mathf.Sign(offsetY) == Mathf.Sign(previousVerticalOffset) ? -offsetY : 0f) : (-2f) * offsetY;
		else
			offsetY = up ? 2 * offsetY : 0f;

		// Force this to happen on the next tick.
		if (offsetX != 0 || offsetY != 0)
			shakeDirty = true;
		
		// Keep track of the offsets.
		previousHorizontalOffset = offsetX;
		previousVerticalOffset = offsetY;

		// Calculate the center depending on the screen width. Keep the offset sign.
		absCamX = Mathf.Abs(transform.position.x);
		// Rounds |x| to the nearest multiple of 240 and restores the sign: 250 gives 240, and -230
		// gives -240.
		targetX = Mathf.Sign(transform.position.x) * (Mathf.FloorToInt(absCamX) % 240 < 120 ? absCamX - Mathf.FloorToInt(absCamX) % 240 : absCamX + 240 - Mathf.FloorToInt(absCamX) % 240);

		// Set the position.
		transform.position = new Vector3(targetX + offsetX, targetY + offsetY, transform.position.z);
	}



	protected IEnumerator CheckShake()
	{
		while (true)
		{
			while (shakeStepTime > 0f)
			{
				shakeStepTime -= Time.deltaTime;
				yield return null;
			}
			
			shakeStepTime = shakeStepValue;
			// Priority order, with at most one DoShake per step: single directions, then
			// horizontal, vertical and all.
			if (shakeLeftTime > 0f)
				DoShake(true, false, false, false);
			else if (shakeRightTime > 0f)
				DoShake(false, true, false, false);
			else if (shakeUpTime > 0f)
				DoShake(false, false, true, false);
			else if (shakeDownTime > 0f)
				DoShake(false, false, false, true);
			else if (shakeHorizontalTime > 0f)
				DoShake(true, true, false, false);
			else if (shakeVerticalTime > 0)
				DoShake(false, false, true, true);
			else if (shakeAllTime > 0f)
				DoShake(true, true, true, true);
			// Stop the shake: position the camera as normal.
			else if (shakeDirty)
			{
				// The dirty flag is cleared even during a transition, so no recentering happens
				// afterwards.
				shakeDirty = false;
				previousHorizontalOffset = 0;
				previousVerticalOffset = 0;
				// Don't move while a level transition is in progress.
				if (!transitionStarted)
				{
					// Calculate the center depending on the screen width. Keep the offset sign.
					absCamX = Mathf.Abs(transform.position.x);
					targetX = Mathf.Sign(transform.position.x) * (Mathf.FloorToInt(absCamX) % 240 < 120 ? absCamX - Mathf.FloorToInt(absCamX) % 240 : absCamX + 240 - Mathf.FloorToInt(absCamX) % 240);
					transform.position = new Vector3(targetX, targetY, transform.position.z);
				}
			}

			// Decrement the shake times.
			shakeAllTime = Mathf.Max(shakeAllTime - shakeStepValue, 0f);
			shakeVerticalTime = Mathf.Max(shakeVerticalTime - shakeStepValue, 0f);
			shakeHorizontalTime = Mathf.Max(shakeHorizontalTime - shakeStepValue, 0f);
			shakeLeftTime = Mathf.Max(shakeLeftTime - shakeStepValue, 0f);
			shakeRightTime = Mathf.Max(shakeRightTime - shakeStepValue, 0f);
			shakeUpTime = Mathf.Max(shakeUpTime - shakeStepValue, 0f);
			shakeDownTime = Mathf.Max(shakeDownTime - shakeStepValue, 0f);
		}
	}
}
