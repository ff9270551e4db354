/*
 * Spins the object about its local x axis, 70 degrees per unit of simulationTime.
 */
using UnityEngine;

public class AgentAnimatorWheel : AgentAnimator
{
	public override void Animate(float simulationTime)
	{
		base.transform.Rotate(new Vector3(simulationTime * 70f, 0f, 0f), Space.Self);
	}
}
