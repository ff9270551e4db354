/*
 * Base for per-agent animation; Animate does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class AgentAnimator : MonoBehaviour
{
	public virtual void Animate(float simulationTime)
	{
	}
}
