/*
 * Rebuilds a reusable list of the positions around a center: the cell below and its four cardinal
 * neighbours, the eight same-level neighbours, then the cell above and its four cardinal
 * neighbours, 18 in all.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridPosCollection
{
	public List<GridPos> positionList;

    public GridPosCollection()
	{
		positionList = new List<GridPos>();
	}

	public void LoadListForCenter(GridPos centerPos)
	{
        positionList.Clear();

        // A center on an overlay layer gets the eight same-level neighbours added here and again
        // in the loop, giving 26 entries with those eight repeated.
        if (centerPos.y == GridPos.manaLayer || centerPos.y == GridPos.steamLayer || centerPos.y == GridPos.omniLayer)
        {
            for (int i = 0; i < GridData.sameLevelMax; i++)
            {
                positionList.Add(centerPos.Offset(i));
            }
        }

        for (int yLevel = -1; yLevel <= 1; yLevel++)
        {
            if (yLevel == -1)
            {
                GridPos bottom = centerPos.Down;
                positionList.Add(bottom);
                for (int i = 0; i < GridData.cardinalMax; i++)
                {
                    positionList.Add(bottom.Offset(i));
                }
            }

            if (yLevel == 0)
            {
                for (int i = 0; i < GridData.sameLevelMax; i++)
                {
                    positionList.Add(centerPos.Offset(i));
                }
            }

            if (yLevel == 1)
            {
                GridPos top = centerPos.Up;
                positionList.Add(top);
                for (int i = 0; i < GridData.cardinalMax; i++)
                {
                    positionList.Add(top.Offset(i));
                }
            }
        }
		
	}
}
