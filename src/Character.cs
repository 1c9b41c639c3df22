/*
 * Drives a staged character's animations from script commands. Control stops any coroutines that
 * conflict with the new command, records the command's index as an async line when the command is
 * not sync, and starts a coroutine that animates the transform or sprites. Move and Jump cancel
 * each other, and so do Nod and Tremble. Each coroutine waits while LevelManager.pause is set and
 * snaps to its final state at the end, or at once if duration is zero or effects are skipped. It
 * then sets LevelManager.ready for sync commands or removes its async line.
 */
using UnityEngine;
using System.Collections;

public class Character : MonoBehaviour
{

	/// <summary>
	/// A Pose command picks one of these sprites by its variant index.
	/// </summary>
	public Sprite[] poses;

	/// <summary>
	/// front shows the current pose; back holds the incoming sprite while it fades in over front.
	/// </summary>
	public SpriteRenderer front;
	public SpriteRenderer back;

	#region MOVING
	private IEnumerator _moveCoroutine;
	private IEnumerator _poseCoroutine;
	/// <summary>
	/// True from the moment PoseCoroutine puts the new sprite on back until it copies it to front;
	/// Control reads it to finish an interrupted pose.
	/// </summary>
	private bool _changingPose = false;
	private IEnumerator _nodCoroutine;
	private IEnumerator _trembleCoroutine;
	private IEnumerator _rotateCoroutine;
    private IEnumerator _jumpCoroutine;

    /// <summary>
    /// Each -1 field holds the command index a non-sync command registered with LevelManager, so
    /// that line can be removed when its effect ends or is replaced.
    /// </summary>
    private int _moveAsyncLin = -1;
	private int _poseAsyncLin = -1;
	private int _nodAsyncLin = -1;
	/// <summary>
	/// How far, in local units, the nod dips below its rest position.
	/// </summary>
	private float _nodRange = 0.35f;
	private int _trembleAsyncLin = -1;
	/// <summary>
	/// Seconds per tremble cycle, followed by the sideways swing in local units.
	/// </summary>
	private float _tremblePeriod = 0.15f;
	private float _trembleAmplitude = 0.1f;
	private int _rotateAsyncLin = -1;
    private int _jumpAsyncLin = -1;
    private float _jumpHeight = 1f;

	/// <summary>
	/// Truncated to an int and set as soon as a rotation starts, before any animation runs.
	/// </summary>
	public int targetDegree = 0;

    /// <summary>
    /// White at zero alpha, the invisible end of the pose crossfade.
    /// </summary>
    private Color _clrWht = new Color (1f, 1f, 1f, 0f);
	#endregion

	/// <summary>
	/// Passes all six stored indices to LevelManager, including any that were already removed or
	/// are still -1.
	/// </summary>
	public void RemoveAllAsyncLins(){
		LevelManager.RemoveAsyncLin (_moveAsyncLin);
		LevelManager.RemoveAsyncLin (_poseAsyncLin);
		LevelManager.RemoveAsyncLin (_nodAsyncLin);
		LevelManager.RemoveAsyncLin (_trembleAsyncLin);
		LevelManager.RemoveAsyncLin (_rotateAsyncLin);
        LevelManager.RemoveAsyncLin(_jumpAsyncLin);
    }

    /// <summary>
    /// positions gives Move and Jump targets by variant, and poses gives Pose sprites. Rotate reads
    /// variant as degrees. index is stored only for non-sync commands, and an unknown type does
    /// nothing.
    /// </summary>
    public void Control(CharacterCommand command, Transform[] positions, int index){
		if (command.type == "Move") {
			if (_moveCoroutine != null) {
				StopCoroutine (_moveCoroutine);
			}
			// The previous line is removed before any new index is stored, so a replaced async
			// command does not stay registered.
			LevelManager.RemoveAsyncLin (_moveAsyncLin);
            if (_jumpCoroutine != null)
            {
                StopCoroutine(_jumpCoroutine);
            }
            LevelManager.RemoveAsyncLin(_jumpAsyncLin);
            if (!command.sync) {
				_moveAsyncLin = index;
			}
			_moveCoroutine = MoveCoroutine (command.duration, positions[command.variant], command.sync);
			StartCoroutine (_moveCoroutine);
		}else if(command.type == "Jump"){
			if (_moveCoroutine != null) {
				StopCoroutine (_moveCoroutine);
			}
			LevelManager.RemoveAsyncLin (_moveAsyncLin);
            if (_jumpCoroutine != null)
            {
                StopCoroutine(_jumpCoroutine);
            }
            LevelManager.RemoveAsyncLin(_jumpAsyncLin);
            if (!command.sync) {
                _jumpAsyncLin = index;
			}
            _jumpCoroutine = JumpCoroutine(command.duration, positions[command.variant], command.sync);
            StartCoroutine (_jumpCoroutine);
		}else if (command.type == "Pose") {
			if (_poseCoroutine != null) {
				StopCoroutine (_poseCoroutine);
			}
			LevelManager.RemoveAsyncLin (_poseAsyncLin);
			if (!command.sync) {
				_poseAsyncLin = index;
			}
            // A pose cut off mid-fade is finished at once: the incoming sprite moves to front at
            // full alpha, so the new fade starts from a settled state.
            if (_changingPose)
            {
                back.color = _clrWht;
                front.sprite = back.sprite;
                front.color = Color.white;
                _changingPose = false;
            }
            _poseCoroutine = PoseCoroutine (command.duration, poses[command.variant], command.sync);
			StartCoroutine (_poseCoroutine);
		}else if (command.type == "Nod") {
			if (_nodCoroutine != null) {
				StopCoroutine (_nodCoroutine);
			}
			LevelManager.RemoveAsyncLin (_nodAsyncLin);

            if (_trembleCoroutine != null)
            {
                StopCoroutine(_trembleCoroutine);
            }
            LevelManager.RemoveAsyncLin(_trembleAsyncLin);
            if (!command.sync) {
				_nodAsyncLin = index;
			}
			_nodCoroutine = NodCoroutine (command.duration, command.sync);
			StartCoroutine (_nodCoroutine);
		}else if (command.type == "Tremble") {

            if (_nodCoroutine != null)
            {
                StopCoroutine(_nodCoroutine);
            }
            LevelManager.RemoveAsyncLin(_nodAsyncLin);
            if (_trembleCoroutine != null) {
				StopCoroutine (_trembleCoroutine);
			}
			LevelManager.RemoveAsyncLin (_trembleAsyncLin);
			if (!command.sync) {
				_trembleAsyncLin = index;
			}
			_trembleCoroutine = TrembleCoroutine (command.duration, command.sync);
			StartCoroutine (_trembleCoroutine);
		}else if (command.type == "Rotate") {
			if (_rotateCoroutine != null) {
				StopCoroutine (_rotateCoroutine);
			}
			LevelManager.RemoveAsyncLin (_rotateAsyncLin);
			if (!command.sync) {
				_rotateAsyncLin = index;
			}
			_rotateCoroutine = RotateCoroutine (command.variant, command.duration, command.sync);
			StartCoroutine (_rotateCoroutine);
		}
	}

	/// <summary>
	/// Reparents while keeping the world position, then eases local position and scale toward zero
	/// and one inside target.
	/// </summary>
	private IEnumerator MoveCoroutine(float duration, Transform target, bool sync){
		transform.SetParent (target, true);
        
		if (duration > 0 && !LevelManager.instance.SkippingVFX()) {
			float value = 0f;
			Vector3 iPos = transform.localPosition;
			Vector3 iScale = transform.localScale;
			
			float progress = 0f, normalProgress = 0f, moveSpeed = 0f;
			
			// value runs at a constant rate from 0 to sqrt(pi), so sin(value²) is zero at both
			// ends and positive between them, giving an ease-in-out speed that progress
			// accumulates.
			float max = Mathf.Sqrt(Mathf.PI), speed = max / duration;
			
			while (value < max) {
				moveSpeed = Mathf.Sin(value * value) * speed;

				progress += moveSpeed * Time.deltaTime;
				// InverseLerp clamps to 0..1, so an overshoot caused by a large frame step cannot
				// carry the character past the target.
				normalProgress = Mathf.InverseLerp(0, 0.894381f, progress);
				transform.localPosition = Vector3.Lerp(iPos, Vector3.zero, normalProgress);
				transform.localScale = Vector3.Lerp(iScale, Vector3.one, normalProgress);
				value += Time.deltaTime * speed;
				yield return null;

				// value does not advance while paused, so the curve resumes where it stopped.
				while (LevelManager.pause) {
					yield return null;
				}
			}
		}
		// Covers any shortfall left by frame steps, and is the whole move when the animation is
		// skipped.
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		if (sync) {
			LevelManager.ready = true;
		} else {
			LevelManager.RemoveAsyncLin (_moveAsyncLin);
		}
	}

    private IEnumerator JumpCoroutine(float duration, Transform target, bool sync)
    {
        transform.SetParent(target, true);

        if (duration > 0 && !LevelManager.instance.SkippingVFX())
        {
            float value = 0f;
            Vector3 iPos = transform.localPosition;
            Vector3 iScale = transform.localScale;

            // These values are read after reparenting, so y is the start height relative to
            // target.
            float x = transform.localPosition.x;
            float y = transform.localPosition.y;
            float z = transform.localPosition.z;

            // The arc peaks _jumpHeight above the higher of start and target. The parabola y =
            // a·t² + b·t, in the share t = 1 - value of the jump still to go, passes through the
            // target at t = 0 and through the start height at t = 1, so a jump straight up, down
            // or in place works too. With start y = 0 and h = 1, b = 4 and a = -4, so the peak of
            // 1 is halfway.
            float h = _jumpHeight + Mathf.Max(0f, y);
            // With a start y of 1 and a height of 1, h is 2, b is about 6.83 and a is about -5.83,
            // so a + b gives the start height of 1 and the peak of 2 comes at t ≈ 0.59. Because h
            // exceeds any positive y, the square root never gets a negative argument.
            float b = 2f * h * (1f + Mathf.Sqrt(1f - y / h));
            float a = -b * b / 4f / h;

            float speed = 1f / duration;

            while (value < 1f)
            {

                // x and z move linearly, so horizontal speed is constant while y follows the arc.
                x = Mathf.Lerp(iPos.x, 0f, value);
                y = a * (1f - value) * (1f - value) + b * (1f - value);
                z = Mathf.Lerp(iPos.z, 0f, value);
                transform.localPosition = new Vector3(x, y, z);

                transform.localScale = Vector3.Lerp(iScale, Vector3.one, value);

                value += Time.deltaTime * speed;

                yield return null;

                while (LevelManager.pause) {
                    yield return null;
                }
            }
        }
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        if (sync)
        {
            LevelManager.ready = true;
        }
        else
        {
            LevelManager.RemoveAsyncLin(_jumpAsyncLin);
        }
    }

    /// <summary>
    /// Places target on back at zero alpha, then fades back in and front out together.
    /// </summary>
    private IEnumerator PoseCoroutine(float duration, Sprite target, bool sync){
		_changingPose = true;
		back.color = _clrWht;
		back.sprite = target;
	
		if (duration > 0 && !LevelManager.instance.SkippingVFX()) {
			float value = 0f;
			Color iColor = front.color;

			float speed = 1f / duration;
			while (value < 1f) {
				// value advances before the lerp, so the first frame already shows some fade, and
				// Color.Lerp clamps any overshoot past 1.
				value += Time.deltaTime * speed;
                back.color = Color.Lerp (_clrWht, Color.white, value);
                front.color = Color.Lerp (iColor, _clrWht, value);
				yield return null;

				while (LevelManager.pause) {
					yield return null;
				}
			}
		}
        back.color = _clrWht;
        front.sprite = target;
        front.color = Color.white;
		
		_changingPose = false;
		if (sync) {
			LevelManager.ready = true;
		} else {
			LevelManager.RemoveAsyncLin (_poseAsyncLin);
		}
	}

	/// <summary>
	/// Starting from zero means a nod that replaces a tremble begins at rest.
	/// </summary>
	private IEnumerator NodCoroutine(float duration, bool sync){
		transform.localPosition = Vector3.zero;
		if (duration > 0 && !LevelManager.instance.SkippingVFX()) {
			float value = 0f;
			Vector3 iPos = transform.localPosition;

			float speed = Mathf.PI * 2f / duration;
			while (value < Mathf.PI * 2f) {
				// (cos − 1) is 0 at both ends and −2 halfway, so the character dips 2 × 0.35 = 0.7
				// units and returns once.
				transform.localPosition = iPos + Vector3.up * (Mathf.Cos (value) - 1f) * _nodRange;
				value += Time.deltaTime * speed;
				yield return null;

				while (LevelManager.pause) {
					yield return null;
				}
			}
		}
		transform.localPosition = Vector3.zero;
		if (sync) {
			LevelManager.ready = true;
		} else {
			LevelManager.RemoveAsyncLin (_nodAsyncLin);
		}
	}

	private IEnumerator TrembleCoroutine(float duration, bool sync){
		transform.localPosition = Vector3.zero;
		if (duration > 0 && !LevelManager.instance.SkippingVFX()) {
			float value = 0f;
			Vector3 iPos = transform.localPosition;

			// This is the angular frequency 2π / period: with 0.15 s it is about 41.9 rad/s, so a
			// 1 s tremble gives about 6.7 shakes of ±0.1.
			float speed = 1f / (_tremblePeriod / Mathf.PI / 2f);
			// Here value counts seconds, so duration sets how long the shaking lasts rather than
			// how many cycles it has.
			while (value < duration) {
				transform.localPosition = iPos + Vector3.right * Mathf.Sin (value * speed) * _trembleAmplitude;
				value += Time.deltaTime;
				yield return null;

				while (LevelManager.pause) {
					yield return null;
				}
			}
		}
		transform.localPosition = Vector3.zero;
		if (sync) {
			LevelManager.ready = true;
		} else {
			LevelManager.RemoveAsyncLin (_trembleAsyncLin);
		}
	}
    
	private IEnumerator RotateCoroutine(int degree, float duration, bool sync){
		Vector3 iRot = transform.localEulerAngles;
		// The angle is not wrapped, so a start of 350 plus 30 gives 380.
		targetDegree = (int) (iRot + Vector3.forward * degree).z;

		if (duration > 0 && !LevelManager.instance.SkippingVFX()) {
			float value = 0f;

			// The turn is applied in increments along the same sin(value²) curve as MoveCoroutine;
			// the assignment after the loop sets the exact angle from iRot.
			float max = Mathf.Sqrt(Mathf.PI), speed = max / duration, moveSpeed = 0f, moveMultiplier = degree / 0.894381f * speed;
			while (value < max) {
				moveSpeed = Mathf.Sin(value * value) * moveMultiplier;
				transform.Rotate (Vector3.forward * Time.deltaTime * moveSpeed);
				value += Time.deltaTime * speed;
				yield return null;

				while (LevelManager.pause) {
					yield return null;
				}
			}
		}
		transform.localEulerAngles = iRot + Vector3.forward * degree;
		
		if (sync) {
			LevelManager.ready = true;
		} else {
			LevelManager.RemoveAsyncLin (_rotateAsyncLin);
		}
	}

	/// <summary>
	/// Lets callers know whether a pose crossfade is still running.
	/// </summary>
	public bool ChangingPose(){
		return _changingPose;
	}
}
