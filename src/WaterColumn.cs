using UnityEngine;
using System.Collections.Generic;
using System.Text;

[SelectionBase]
public class WaterColumn : MonoBehaviour {
	const float pipeArea = 1f;
	const float pipeLength = 1f;
	public static float minFill = .00001f;
	public static float upperHeight = 10000f;
	public float fillAmount;
	public float offset;
	public Block block;
	public float minFlowPerSec = .1f;
	public WaterColumn[] neighbors;
	public float[] outFlow, inFlow;
	public Coord coord;
	public float lowFlowDuration;
	public float flowDelta;
	public WaterDuct parentDuct;
	public TerrainColumn parentTerrain;
	public bool frozen;
	public float frameFlowInDebug;
	public float frameFlowIn, frameFlowOut;


	public MeshRenderer surfaceBox, surfaceRenderer;
	public MeshFilter surfaceMeshFilter;
	public Mesh surfaceMeshInstance;

	public MeshData meshData;

	// Maps corner index to height value
	public float[] internalEdges;
	public float[] neighborEdges;
	public float[] flowEdges; // cached values -- i will need this a ligot
	
	// Used to generate mesh
	public float[] globalCorners;
	public float[] localCorners;
	public float[] globalBaselines;

	public bool[] activeFlowDirections;
	public bool[] infiniteSinkDirections;
	public float minFlowPerFrame;
	public bool isCappingFlow;
	public bool isActive;

	public bool isSource;
	public float startFill;
	
	private void Awake() {
		outFlow = new float[TankManager.flowDirMax];
		inFlow = new float[TankManager.flowDirMax];
		// Neighbor and flow-direction arrays are sized by manager constants; the loops below
		// assume that flowDirMax is no larger than neighborMax.
		neighbors = new WaterColumn[WaterManager.neighborMax];
		neighborEdges = new float[WaterManager.flowDirMax];
		flowEdges = new float[WaterManager.flowDirMax];
		
		activeFlowDirections = new bool[WaterManager.flowDirMax];
		infiniteSinkDirections = new bool[WaterManager.flowDirMax];
		
		// Height values for corners
		localCorners = new float[4]; // I will have this data locally too, just to keep.
		globalCorners = new float[4];
		globalBaselines = new float[4];

		internalEdges = new float[4];

		
		// Create a new mesh instance
		surfaceMeshFilter.sharedMesh = new Mesh();
		surfaceMeshInstance = surfaceMeshFilter.sharedMesh;
		
		meshData = new MeshData(surfaceMeshInstance);
	}
	
	public GridPos Position { get { return block.Position; } }
	
	public Vector3 TopVector() {
		float h = GlobalFill();
		return new Vector3(Position.x, h, Position.z);
	}
	
	// pipe length: 1 unit
	// height difference on both ends: 2 units
	// pipe area -- 1^2 unit ? 
	public void CalcDuctData() {
		// Only duct water uses this; terrain water goes through CalcLocalTerrainData.
		if (null == parentDuct) {
			return;
		}
		
		offset = (Position.y * GridPos.blockHeight) + parentDuct.groundOffset;
		
		// Height offsets per corner. This is irrelevant becausewater ob the same level flows to each other
		for (int i = 0; i < 4; i++) {
			// Duct height might not always be 0.25
			
			// Baselines are flat plains, we dont skink the mesh plr edges
			globalBaselines[i] = offset;
			
			internalEdges[i] = Position.y + parentDuct.LocalHeightForSide(i);
		}
	}
	
	public void CalcLocalTerrainData() {
		if (parentTerrain == null) {
			return;
		}
		// Use terrain data for meshgen
		offset = Position.y * GridPos.blockHeight;
		for (int i = 0; i < 4; i++) {
			globalBaselines[i] = parentTerrain.GetGlobalCorner(i);
			// Sort of lame to store this, when i could just get it from the coorner
			internalEdges[i] = parentTerrain.GlobalEdgeMin(i);
		}
	}
	
	public void ToggleFrozen() {
		frozen = !frozen;
		if (frozen) {
			surfaceBox.material.color = Color.black;
		}
		else {
			surfaceBox.material.color = Color.white;
		}
	}
	
	public float GlobalFill() {
		return fillAmount + offset;
	}
	
	/// <summary>
	/// An empty neighbor, or one whose direction isn't flowing, returns null.
	/// </summary>
	public WaterColumn ActiveFlowNeighbor(int dirInt) {
		WaterColumn n = neighbors[dirInt];
		if (null != n && n.fillAmount > 0f) {
			if (dirInt < WaterManager.flowDirMax && !activeFlowDirections[dirInt]) {
				return null;
			}
			return n;
		}
		return null;
	}
	
	public void PrintNeighbors() {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < WaterManager.neighborMax; i++) {
			if (null != neighbors[i]) {
				sb.Append(i + " ");
			}
		}
		Debug.Log(Position + " neighbors: " + sb);
	}
	
	public bool IsTerrainWater() {
		return null == parentDuct;
	}
	
	/// <summary>
	/// Solid or full terrain neighbors resolve to the lowest water at or above this column's level;
	/// open ones resolve to the highest water at its level.
	/// </summary>
	public void LoadNeighbors() {
		// Loads lowest water or null, nearby.
		// May load same-height water if impeded by wall.
		for (int i = 0; i < WaterManager.neighborMax; i++) {
			GridPos n = Position.Offset(i);
			// Do not load nulls
			if (!BlockManager.Instance.InBounds(n)) {
				neighbors[i] = null;
				continue;
			}

			// Stops at ledges
			bool childSolid = false;
			if (GroundFillState.Full == BlockManager.Instance.TerrainFillStateForPos(n).fillState) {
				childSolid = true;
			}
			else {
				// Also stops at properly configured structures.
				Block b = BlockManager.Instance.GetBlock(n);
				if (null != b
					&& null != b.structure
					&& WaterPermeability.Solid == b.structure.waterPermeability) {
					childSolid = true;
				}
			}
			
			if (childSolid) {
				TerrainColumn tCol = BlockManager.Instance.GetTerrain(n);
				if (tCol == null) {
					// Occurs on level fringe
					neighbors[i] = null;
				}
				else {
					// Lets try terrain within bounds!
					int useY = Mathf.Max(Position.y, tCol.globalMinBlockY);
					neighbors[i] = WaterManager.Instance.GetLowestWater(n.x, useY, n.z);
				}
			}
			else {
				neighbors[i] = WaterManager.Instance.GetHighestWater(n.x, Position.y, n.z);
			}
		}
		
		for (int i = 0; i < WaterManager.flowDirMax; i++) {
			infiniteSinkDirections[i] = false;
			if (null != neighbors[i]) {
				int inverse = GridData.Inverse(i);
				neighborEdges[i] = neighbors[i].internalEdges[inverse];
			}
			// Its ok to set a neighbor height on a Missing Edge
			else {
				GridPos offsetPos = Position.Offset(i);
				neighborEdges[i] = WaterManager.Instance.HighestNeighborEdge(offsetPos, GridData.Inverse(i));
				infiniteSinkDirections[i] = WaterManager.Instance.FallsIntoSea(offsetPos);
			}
		}
		
		// Absorb neighbor edge data into our internal data
		for (int i = 0; i < WaterManager.flowDirMax; i++) {
			// Water must rise above the higher of the two edges to cross, e.g. edges 2.0 and 2.25
			// give 2.25.
			flowEdges[i] = Mathf.Max(neighborEdges[i], internalEdges[i]);
		}
	}
	
	/// <summary>
	/// Computes outflow per direction: a damped pipe model where the flow keeps 98% of last frame's
	/// value and adds gravity times the height difference.
	/// </summary>
	public void CalcFlowOut(float deltaTime) {
		// Frozen columns zero their stored flow, but this frame's flow is still computed below.
		if (frozen) {
			for (int i = 0; i < TankManager.flowDirMax; i++) {
				outFlow[i] = 0f;
			}
		}
		
		// 1 square unit of pipe
		float area = 1f;
		float myGlobalFill = GlobalFill();
		frameFlowOut = 0;
		// For each cardinal directoin
		for (int i = 0; i < TankManager.flowDirMax; i++) {
			WaterColumn n = neighbors[i];
			// Has a neighbor or an infinite sink?
			if (null == n && !infiniteSinkDirections[i] && myGlobalFill > flowEdges[i]) {
				
				// Use a non-linear algorithm to prevent bridging over walls.
				float delta = Mathf.InverseLerp(1f, .1f, myGlobalFill - flowEdges[i]) * .05f;
				if (myGlobalFill - flowEdges[i] > delta) {
					Debug.DrawLine(Position.WorldVector + Vector3.up, Position.Offset(i).WorldVector, Color.magenta, 3f);
					
					// Make new water column
					n = WaterManager.Instance.CreateOverflowWater(Position.Offset(i));
					if (null != n) {
						n.isActive = true;
						// The new column and its neighbors reload their neighbors so they can see
						// each other this frame.
						n.LoadNeighbors();
						
						for (int j = 0; j < TankManager.flowDirMax; j++) {
							WaterColumn ngg = n.neighbors[j];
							if (null != ngg) {
								ngg.LoadNeighbors();
							}
						}
					}
				}
			}
			if (null != n || infiniteSinkDirections[i]) {
				if (flowEdges[i] >= myGlobalFill) {
					outFlow[i] = 0f;
					activeFlowDirections[i] = false;
				}
				else {
					float fillDifference; // Vertical
					// Only null for level sinks
					if (null != n) {
						fillDifference = myGlobalFill - n.GlobalFill();
					}
					else {
						fillDifference = myGlobalFill - (float)BlockManager.seaLevel;
					}
					
					if (null != n && !n.isActive) {
						// Closed loop
						if (fillDifference < .02f) {
							outFlow[i] = 0f;
							activeFlowDirections[i] = true;
							continue;
						}
						else {
							n.isActive = true;
						}
					}
					
					minFlowPerFrame = minFlowPerSec * deltaTime;
					float fOut = outFlow[i] * .98f + deltaTime * area * pipeLength * (9.8f * fillDifference / pipeLength);
					// Flows below the per-frame minimum are dropped to zero so that settling can
					// finish.
					if (fOut < minFlowPerFrame) {
						fOut = 0;
					}
					frameFlowOut += fOut;
					outFlow[i] = fOut;
					activeFlowDirections[i] = true;
				}
			}
			else {
				activeFlowDirections[i] = false;
			}
		}
		// Determine if we're flowing out more than we have.
		// NOT gucci after deltaTime spikes e.g. after importing game
		if (frameFlowOut > 0 && frameFlowOut > fillAmount) {
			isCappingFlow = true;
			float sum = frameFlowOut;
			frameFlowOut = 0f;
			for (int i = 0; i < WaterManager.flowDirMax; i++) {
				float ratio = (outFlow[i] / sum);
				outFlow[i] = ratio * fillAmount;
				frameFlowOut += outFlow[i];
			}
		} else {
			isCappingFlow = false;
		}
		
		// Aggregate flow out for flow in
		for (int i = 0; i < WaterManager.flowDirMax; i++) {
			// With this outFlow some other tank's frameFlowIn
			if (outFlow[i] > 0f) {
				// possibly null // sink 
				WaterColumn n = neighbors[i];
				// Sea sinks have no column, so their outflow just leaves the system.
				if (null != n) {
					n.frameFlowIn += outFlow[i];
				}
			}
		}
	}
	
	// Absorb neighbors flow out into this flow in
	public void Flow() {
		startFill = fillAmount;
		for (int i = 0; i < TankManager.flowDirMax; i++) {
			// Testing flow from source -> source
			// valid even with a null source.
			int inverse = GridData.Inverse(i);
			WaterColumn n = neighbors[inverse];
			if (null != n) {
				inFlow[i] = n.outFlow[i];
			}
		}
		
		fillAmount += frameFlowIn;
		fillAmount -= frameFlowOut;
		
		// This adds in and out, so it only stays under 0.001 when both are close to zero.
		flowDelta = Mathf.Abs(frameFlowIn + frameFlowOut);
		// Check if this is a source
		if (flowDelta < .001f) {
			lowFlowDuration += TimeManager.deltaGameTime;
			
			// After a second of little flow, the column goes to rest and its fill is rounded to
			// three decimals.
			if (lowFlowDuration >= 1f) {
				isActive = false;
				lowFlowDuration = 0f;
				fillAmount = Mathf.RoundToInt(fillAmount * 1000f) / 1000f;
				
				// This saves us from de-sourcing influent pipes on a changing source flow rate.
				for (int i = 0; i < neighbors.Length; i++) {
					WaterColumn n = neighbors[i];
					// A resting column next to a source becomes a source and takes that source's
					// surface height.
					if (null != n && n.isSource) {
						isSource = true;
						// Needed to copy this, due to floaty reference changes per frame.
						fillAmount = n.GlobalFill() - offset;
						return;
					}
				}
			}
		} else {
			lowFlowDuration = 0f;
		}
		
		frameFlowInDebug = frameFlowIn;
		frameFlowIn = 0f;
		
		// Sources never change level; they return to the fill they had at the start of the frame.
		if (isSource) {
			fillAmount = startFill;
		}
	}
	
	/// <summary>
	/// Moves this column to another cell and updates both blocks and the lookup dict; the column
	/// becomes active and is no longer a source.
	/// </summary>
	public void MoveToBlock(GridPos nextPos) {
		Block b = block;
		b.waterColumn = null;
		WaterManager.Instance.waterColumnDict[b.Position] = null;
		
		Block nextBlock = BlockManager.Instance.GetBlock(nextPos);
		if (null == nextBlock) {
			nextBlock = BlockManager.Instance.CreateEmptyBlock(nextPos);
		}
		
		nextBlock.waterColumn = this;
		block = nextBlock;
		gameObject.transform.position = nextPos.WorldVector;
		
		WaterManager.Instance.waterColumnDict[nextPos] = this;
		
		CalcLocalTerrainData();
		isActive = true;
		isSource = false;
		WaterManager.Instance.UpdateMeshFromCorners(this);
	}
	
	void OnDestroy() {
		if (null != surfaceMeshInstance) {
			Destroy(surfaceMeshInstance);
		}
	}
	
	public void RemoveFromGame(bool updateMetadata) {
		WaterManager.Instance.waterColumnList.Remove(this);
		block.waterColumn = null;
		WaterManager.Instance.waterColumnDict[Position] = null;
		if (updateMetadata) {
			block.OnComponentRemoved();
		}
		
		Destroy(gameObject);
	}
}
