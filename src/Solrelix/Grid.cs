using GLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Spatial buckets of GridObjects by grid position. m_objectCounts is a snapshot that changes
	/// only when Update runs.
	/// </summary>
	public class Grid
	{
		public List<GridObject>[,] m_objects;

		public Dictionary<GridObject, Vector2i> m_objectPositions;

		public int[,] m_objectCounts;

		public readonly Vector2i m_size;

		public Grid(Vector2i size)
		{
			m_size = size;
			m_objects = new List<GridObject>[m_size.m_x, m_size.m_y];
			m_objectCounts = new int[m_size.m_x, m_size.m_y];
			m_objectPositions = new Dictionary<GridObject, Vector2i>();
			for (int i = 0; i < m_size.m_x; i++)
			{
				for (int j = 0; j < m_size.m_y; j++)
				{
					m_objects[i, j] = new List<GridObject>();
					m_objectCounts[i, j] = 0;
				}
			}
		}

		/// <summary>
		/// Reset leaves m_objectCounts as it was until the next Update.
		/// </summary>
		public void Reset()
		{
			m_objectPositions.Clear();
			int i = 0;
			while (i < m_size.m_x)
			{
				int j = 0;
				while (j < m_size.m_y)
				{
					m_objects[i, j].Clear();
					j++;
				}
				i++;
			}
		}

		public void Update()
		{
			int i = 0;
			while (i < m_size.m_x)
			{
				int j = 0;
				while (j < m_size.m_y)
				{
					m_objectCounts[i, j] = m_objects[i, j].Count;
					j++;
				}
				i++;
			}
		}

		/// <summary>
		/// Objects outside the grid are logged and not stored, so a later Update call on them
		/// re-adds them through the missing-object path.
		/// </summary>
		public void AddGridObject(GridObject gridObject)
		{
			Vector2i gridPosition = gridObject.GetGridPosition();
			if (gridPosition.m_x >= m_size.m_x || gridPosition.m_y >= m_size.m_y || gridPosition.m_x < 0 || gridPosition.m_y < 0)
			{
				Debug.LogWarning("Object outside of grid!");
			}
			else
			{
				m_objectPositions[gridObject] = gridPosition;
				m_objects[gridPosition.m_x, gridPosition.m_y].Add(gridObject);
			}
		}

		/// <summary>
		/// The object is taken out of the bucket it was stored in, even if it moved since; one the
		/// grid does not hold is looked for at its current grid position, with no bounds check.
		/// </summary>
		public void RemoveGridObject(GridObject gridObject)
		{
			Vector2i gridPosition = m_objectPositions.ContainsKey(gridObject) ? m_objectPositions[gridObject] : gridObject.GetGridPosition();
			m_objectPositions.Remove(gridObject);
			m_objects[gridPosition.m_x, gridPosition.m_y].Remove(gridObject);
		}

		public void UpdateGridObject(GridObject gridObject)
		{
			if (!m_objectPositions.ContainsKey(gridObject))
			{
				Debug.LogWarning("Object missing in grid!");
				AddGridObject(gridObject);
				return;
			}
			Vector2i gridPosition = gridObject.GetGridPosition();
			Vector2i vector = m_objectPositions[gridObject];
			if (gridPosition != vector)
			{
				m_objects[vector.m_x, vector.m_y].Remove(gridObject);
				m_objects[gridPosition.m_x, gridPosition.m_y].Add(gridObject);
				m_objectPositions[gridObject] = gridPosition;
			}
		}

		/// <summary>
		/// The end bound is inclusive and capped at size - 1, so the square covers position - range
		/// up to position + range within the grid. Matching uses the
		/// exact runtime type, so subclasses are not included.
		/// </summary>
		public List<GridObject> GetGridObjects(Type type, Vector2i position, int range)
		{
			Vector2i start = new Vector2i(Math.Max(0, position.m_x - range), Math.Max(0, position.m_y - range));
			Vector2i end = new Vector2i(Math.Min(m_size.m_x - 1, position.m_x + range), Math.Min(m_size.m_y - 1, position.m_y + range));
			List<GridObject> list = new List<GridObject>();
			for (int i = start.m_x; i <= end.m_x; i++)
			{
				for (int j = start.m_y; j <= end.m_y; j++)
				{
					foreach (GridObject item in m_objects[i, j])
					{
						if (item.GetType() == type)
						{
							list.Add(item);
						}
					}
				}
			}
			return list;
		}

		public List<GridObject> GetGridObjects(Type type, Vector2i position)
		{
			List<GridObject> list = new List<GridObject>();
			foreach (GridObject @object in m_objects[position.m_x, position.m_y])
			{
				if (@object.GetType() == type)
				{
					list.Add(@object);
				}
			}
			return list;
		}

		public int GetObjectCount(Vector2i position)
		{
			return m_objectCounts[position.m_x, position.m_y];
		}
	}
}
