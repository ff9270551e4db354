using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything on the map that can be highlighted, selected and deleted with the cursor: buildings,
/// structures, item sources and agents.
/// </summary>
public class WorldEntity : MonoBehaviour
{
	public bool isSelected;
	public bool isHighlighted;
	public SecondaryHighlightType secondaryHighlightType;

	// outlines are added to the renderers on demand, and thrown away when the renders change
	protected List<cakeslice.Outline> outlines;

	protected virtual void Awake()
	{
	}

	public virtual string Title()
	{
		return name;
	}

	public virtual Vector3 ArrowTargetPosition()
	{
		return transform.position + new Vector3(0f, 1f, 0f);
	}

	public virtual bool IsPrimaryHighlightObject()
	{
		return true;
	}

	public virtual bool DisplaysSelectionDetails()
	{
		return false;
	}

	public virtual bool IsDeletable()
	{
		return false;
	}

	public virtual bool IsRotatable()
	{
		return false;
	}

	public virtual void Rotate(bool reverse)
	{
	}

	/// <summary>
	/// -1 when the entity has no facing the cursor should take over.
	/// </summary>
	public virtual int TargetFacingDirection()
	{
		return -1;
	}

	public virtual void OnDoubleClick()
	{
	}

	public virtual void HighlightAllEntityLinks()
	{
	}

	public virtual void DeleteFromCursor()
	{
		if (null != Menu.Instance)
			Menu.Instance.TestForStateDisplayChange(this);
	}

	/// <summary>
	/// Drops the entity from every cursor set and highlight, then destroys its object.
	/// </summary>
	public virtual void RemoveFromGame(bool updateMetadata)
	{
		CustomCursor c = CustomCursor.Instance;
		if (null != c)
		{
			if (null != c.selectedWorldEntities && c.selectedWorldEntities.worldEntities.Contains(this))
				c.selectedWorldEntities.RemoveEntity(this);
			if (null != c.highlightedWorldEntities && c.highlightedWorldEntities.worldEntities.Contains(this))
				c.highlightedWorldEntities.RemoveEntity(this);
			if (null != c.ancillaryHighlightedEntities)
				c.ancillaryHighlightedEntities.Remove(this);
		}
		if (null != TileHighlightManager.Instance)
			TileHighlightManager.Instance.secondaryHighlights.Remove(this);
		isSelected = false;
		isHighlighted = false;
		Destroy(gameObject);
	}

	public virtual void OnHighlightStateChanged()
	{
		CalcOutlineDisplay();
	}

	public virtual void OnSelectedStateChanged()
	{
		CalcOutlineDisplay();
		if (null != Menu.Instance)
			Menu.Instance.TestForStateDisplayChange(this);
	}

	/// <summary>
	/// Outlined while selected, highlighted or carrying a secondary highlight.
	/// </summary>
	public virtual void CalcOutlineDisplay()
	{
		bool show = isSelected || isHighlighted || secondaryHighlightType != SecondaryHighlightType.None;
		if (null == outlines)
		{
			if (!show)
				return;
			outlines = new List<cakeslice.Outline>();
			foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
			{
				cakeslice.Outline o = r.gameObject.GetComponent<cakeslice.Outline>();
				if (null == o)
					o = r.gameObject.AddComponent<cakeslice.Outline>();
				outlines.Add(o);
			}
		}
		foreach (cakeslice.Outline o in outlines)
		{
			if (null != o)
				o.enabled = show;
		}
	}

	public void ClearOutlines()
	{
		if (null == outlines)
			return;
		foreach (cakeslice.Outline o in outlines)
		{
			if (null != o)
				Destroy(o);
		}
		outlines = null;
	}
}
