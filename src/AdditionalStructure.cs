/*
 * Describes an extra structure placed alongside a building: its position, its facing, and an
 * optional link to another grid position. ConfigurePreview moves a preview object to the position
 * and rotates it toward the link if there is one, or to the facing otherwise.
 */
using UnityEngine;

public class AdditionalStructure
{
    public StructureType structureType;

    public GridPos position;

    public int facingDir;

    public bool isValid;

    public GridPos linkedPosition;

    public int dirTowardsLink;

    public AdditionalStructure(StructureType type, GridPos position, int facingDir)
    {
        structureType = type;
        this.position = position;
        this.facingDir = facingDir;
        isValid = true;
        // -1 means no link, and ConfigurePreview checks for it to fall back to facingDir.
        dirTowardsLink = -1;
    }

    public AdditionalStructure(StructureType type, GridPos position, int facingDir, GridPos linkedPosition, int dirTowardsLink)
    {
        structureType = type;
        this.position = position;
        this.facingDir = facingDir;
        this.linkedPosition = linkedPosition;
        this.dirTowardsLink = dirTowardsLink;
        isValid = true;
    }

    public override string ToString()
    {
        return $"[AdditionalStructure] {structureType} {position}";
    }

    public void ConfigurePreview(GameObject previewObject)
    {
        previewObject.transform.position = position.WorldVector;
        if (dirTowardsLink != -1)
        {
            previewObject.transform.rotation = GridData.RotationForDir(dirTowardsLink);
        }
        else
        {
            previewObject.transform.rotation = GridData.RotationForDir(facingDir);
        }
    }
}
