/*
 * Computes a speed for the owning object from its x position relative to the zeppelin's, in one of
 * three modes. The result is clamped to the min/max range. animatorSpeed is speed divided by the
 * range midpoint, clamped to 0.65–2.
 */
using UnityEngine;

public class RubberBand
{
	public RubberBandType rubberBand;

	public float minimumSpeed=1f, maximumSpeed=12f;

	public Transform targetTransform;

	private Transform myTransform;

	private float coeff;
	
	private float med;

	public float speed, animatorSpeed;

	public RubberBand(Transform mytransform)
	{
		animatorSpeed = 1;
		targetTransform = GameController.instance.zeppelin.transform;
		myTransform = mytransform;
	}

	public float CalcSpeed()
	{
		// med is the midpoint of the speed range, 6.5 for the defaults 1 and 12; read here, as the
		// callers set the range after construction.
		med = (maximumSpeed-minimumSpeed)/2 + minimumSpeed;
		switch(rubberBand) 
		{

			// The default mode returns the midpoint unclamped, with animator speed 1.
			default:
				speed = med;
				animatorSpeed = 1f;
				return speed;

			case (RubberBandType.Type1):
				
				// The ratio is raised to the tenth power, so a ratio of 1.1 gives about 2.59 times
				// med.
				coeff = (targetTransform.position.x + 25)/myTransform.position.x;

				coeff = coeff*coeff*coeff*coeff*coeff;
				coeff = coeff*coeff;

				speed = med * coeff;

				break;

			case (RubberBandType.Type2):

				// Speed is the squared gap over med: a gap of 10 with med 6.5 gives about 15.4,
				// clamped to 12.
				if((targetTransform.position.x - myTransform.position.x + 30)>0)
					coeff = (targetTransform.position.x - myTransform.position.x + 30)*(targetTransform.position.x - myTransform.position.x + 30)/med;
				else
					coeff = minimumSpeed;

				speed = coeff;

				break;
		}

		animatorSpeed = speed/med;

		animatorSpeed = Mathf.Clamp(animatorSpeed, 0.65f, 2);

		return Mathf.Clamp(speed, minimumSpeed, maximumSpeed);
	}

}
