/*
 * Structure that queues linkable Forester buildings for a metadata update when placed from the
 * cursor, and again when removed with updateMetadata set.
 */
using UnityEngine;

public class TreePlanter : Structure {

    protected override void OnCreatedFromCursor(StructureType type) {
        base.OnCreatedFromCursor(type);
        BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Forester);
    }

    public override void RemoveFromGame (bool updateMetadata) {
		if (updateMetadata) {
            BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(BuildingType.Forester);
        }
        base.RemoveFromGame(updateMetadata);
    }
}
