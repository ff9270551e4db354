/*
 * Editor-created asset describing one structure kind: its placement rules, anchoring, navigation,
 * water and terrain texture behaviour, plus the prefab and icon used to show it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Structure Def", menuName = "New Structure Def")]
public class ScriptableStructureDef : ScriptableObject
{
    /// <summary>
    /// Held as a plain string, separate from the StructureType enum that StructureExtensions uses
    /// to look defs up.
    /// </summary>
    public string type;
    public bool enabled;
    public bool usesBlockCursor;
    public bool isDirectionAgnostic;
    public bool requiresTerrainBase;
    public StructureCategory category;
    public GroundFillState fillState;
    public AnchorPattern anchorPattern;
    public AnchorPattern externalAnchorPattern;
    public StructureOverlayLayer overlayLayer;
    public StructureEquivalenceLayer equivalenceLayer;
    public NavPathType navTypeForCenter;
    public NavPathType navTypeForTop;
    public WaterPermeability waterPermeability;
    public TerrainTextureType terrainTextureOverwrite;
    public GameObject prefab;
    public Sprite icon;
}
