/*
 * Slides an object in viewport y between -0.12, where it is hidden, and 0.091, where it is shown.
 * MoveUp starts from the bottom and enables the collider; MoveDown starts from the top when idle
 * or reverses from the current position, and disables the collider. Update moves at 1.5 units per
 * second after any delay and stops at either limit, deactivating the object at the bottom.
 */
using UnityEngine;

public class UIMove : MonoBehaviour
{
	private const float posYMin = -0.12f;

	private const float posYMax = 0.091f;

	private float speedY = 1.5f;

	private float mDelayTimer;

	private bool isMoving;

	private exViewportPosition viewPos;

	public float delayTime
	{
		set
		{
			this.mDelayTimer = value;
		}
	}

    /// <summary>
    /// Stops any motion and hides the object at the bottom position.
    /// </summary>
    public void Reset()
    {
        isMoving = false;

        this.gameObject.SetActive(false);

        if (viewPos != null)
            viewPos.y = posYMin;
    }

    public void MoveUp()
	{
		if (!this.isMoving)
		{
			if (this.viewPos == null)
			{
				this.viewPos = base.GetComponent<exViewportPosition>();
			}
			this.viewPos.y = -0.12f;
			this.speedY = Mathf.Abs(this.speedY);
			this.isMoving = true;
			base.gameObject.SetActive(true);
			base.gameObject.collider.enabled = true;
			// Both moves zero the delay, so a delayTime set before MoveUp or MoveDown is lost; it
			// has to be set after them.
			this.mDelayTimer = 0f;
		}
	}

	public void MoveDown()
	{
		// Ignored while already moving down; while moving up it reverses from the current height.
		if (!this.isMoving || this.speedY >= 0f)
		{
			if (this.viewPos == null)
			{
				this.viewPos = base.GetComponent<exViewportPosition>();
			}
			if (!this.isMoving)
			{
				this.viewPos.y = 0.091f;
			}
			else if (this.viewPos.y <= -0.12f)
			{
				this.viewPos.y = -0.12f;
			}
			this.speedY = -Mathf.Abs(this.speedY);
			this.isMoving = true;
			base.gameObject.collider.enabled = false;
			this.mDelayTimer = 0f;
		}
	}

	private void Update()
	{
		if (this.isMoving)
		{
			if (this.mDelayTimer > 0f)
			{
				this.mDelayTimer -= Time.deltaTime;
			}
			else
			{
				if (this.viewPos == null)
				{
					this.viewPos = base.GetComponent<exViewportPosition>();
				}
				// At 1.5 per second the full 0.211 span takes about 0.14 s; overshoot is clamped
				// to the limit.
				if (this.speedY > 0f && this.viewPos.y <= 0.091f)
				{
					this.viewPos.y += this.speedY * Time.deltaTime;
					if (this.viewPos.y > 0.091f)
					{
						this.viewPos.y = 0.091f;
						this.isMoving = false;
					}
				}
				if (this.speedY < 0f && this.viewPos.y >= -0.12f)
				{
					this.viewPos.y += this.speedY * Time.deltaTime;
					if (this.viewPos.y < -0.12f)
					{
						this.viewPos.y = -0.12f;
						base.gameObject.SetActive(false);
						this.isMoving = false;
					}
				}
			}
		}
	}
}
