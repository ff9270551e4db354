/*
 * Simulates one cell of water per step using fill and pressure values. Other code writes flow
 * amounts into fillThisUpdate and drainThisUpdate before ApplyFill runs. ApplyFill adds the
 * inflow, subtracts the drain, moves any fill above 1 into pressure and then redraws the mesh;
 * Reset clears the per-step accumulators. Evaporate slowly drains still cells and queues them on
 * BlockManager for destruction once they are empty. Cells marked isAtRest skip both steps.
 */
using UnityEngine;

public class WaterBlock : MonoBehaviour {
	[Range(0f, 1f)]
	public float pressure;
	public float targetFlowOut;
	public bool isAtRest;
	/// <summary>
	/// Per-step scale for source inflow and evaporation; evaporation removes 0.03 × 0.02 = 0.0006
	/// fill per call.
	/// </summary>
	float timeFactor = .02f;
	float evaporateSpeed = .03f;
	public Block block;
	public float maxFill;
	public float fill;
	public MeshRenderer waterRender;
	public bool isSource;
	private bool didFillDown;
	public float downFillPerSecond;

	// Debug
	public float fillThisUpdate;
	public float drainThisUpdate;
	public Vector3 current;
	public Vector3 lastCurrent;
	public float lastFillIn;
	public float lastCurrentMagnitude;
	public Vector3 debug0, debug1, debug2, debug3;
	private GridData data { get { return block.data; } }
	private bool didFillLastUpdate;

	public bool didEvaporate;
	public bool didGetDestroyed;
	public float maxOutfill;
	public float evaporateCounter;
	
	public void Reset() {
		current = Vector3.zero;
		fillThisUpdate = 0f;
		drainThisUpdate = 0f;
		didFillDown = false;
		maxOutfill = 0f;
	}
	
	public void Evaporate() {
		if (isAtRest) {
			return;
		}

		// Evaporate!
		if (lastCurrentMagnitude < .0001) {
			// Only nearly empty cells (under 0.1) or nearly full cells (over 0.95) evaporate;
			// cells in between keep their water.
			if (fill < .1f || (fill > .95f)) {
				fill -= evaporateSpeed * timeFactor;
				UpdateRender();
				if (fill <= 0f) {
					didEvaporate = true;
					// The cell is queued rather than destroyed here, with didEvaporate marking
					// why.
					BlockManager.Instance.waterBlocksToDestroy.Add(this);
				}
			}
		}
		return;
	}
	
	public void ApplyFill() {
		if (isAtRest) {
			return;
		}
		// Water Sources
		if (isSource) {
			// A source gets a fixed 0.1 inflow each step, replacing whatever was accumulated.
			fillThisUpdate = 5f * timeFactor;
		}
		
		// Flow
		fill += fillThisUpdate;
		fill -= drainThisUpdate;

		if (drainThisUpdate > fillThisUpdate) {
			// A net drain also bleeds pressure: inflow 0.1 with drain 0.3 lowers pressure by 0.2.
			pressure -= (drainThisUpdate - fillThisUpdate);
		}
		
		// Pressure coverts volume into surface volume.
		if (fill > 1f) {
			// Example: fill 1.3 becomes 1, and pressure rises by 0.3 before being clamped to 0..1.
			float excess = fill - 1f;
			fill -= excess;
			pressure += excess;
		}
		pressure = Mathf.Clamp01(pressure);
		
		if (isSource) {
			// Only sources are clamped here, so a non-source's fill can end up below zero.
			fill = Mathf.Clamp01(fill);
		}
		
		if (null == waterRender) {
			Debug.Log("Null wwater render on " + gameObject.name);
			return;
		}
		// And a mesh for debug
		UpdateRender();
		DrawCurrent();
		
		lastCurrent = current;
		lastFillIn = fillThisUpdate;

		// Stored squared and scaled by 1000 for the threshold in Evaporate.
		lastCurrentMagnitude = Vector3.SqrMagnitude(current) * 1000;
	}

	public void UpdateRender() {
		// Cells that filled downward draw nothing.
		if (didFillDown) {
			waterRender.enabled = false;
			return;
		}
		if (fill <= 0) {
			waterRender.enabled = false;
			return;
		}
		
		// Render as water
		float fillHeight = Mathf.Clamp01(fill);
		waterRender.enabled = true;
		waterRender.transform.localScale = new Vector3(1f, fillHeight, 1f);
		// Grows the mesh up from the cell's bottom: at fill 0.5 the height is 0.5 and the centre
		// sits at -0.25.
		waterRender.transform.localPosition = new Vector3(0f, -0.5f + (fillHeight * 0.5f), 0f);
	}	
	
	private void DrawAdvect(float amount, BlockDir dir, float h, Color c) {
		Vector3 yVector = Vector3.up * fill;
		Vector3 heightAdjusted = transform.position + yVector + new Vector3(0f, h, 0f);
		Debug.DrawLine(heightAdjusted, heightAdjusted + (GridPos.VectorForBlockDir((int)dir) * amount * 5f), c);
	}
	
	public void FlowCurrent() {
	}
	
	private void DrawCurrent() {
		Vector3 yVector = Vector3.up * fill;
		Vector3 heightAdjusted = transform.position + yVector;
		Debug.DrawLine(heightAdjusted, heightAdjusted + current * 5f, Color.red);
	}
	
	public void FlowDown() {
	}
}
