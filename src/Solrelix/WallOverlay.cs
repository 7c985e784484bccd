/*
 * Plain data for one wall overlay: its direction, tile position, display flag and one shared
 * half-transparent white colour.
 */
using UnityEngine;
using GLib;

namespace Solrelix
{
	public class WallOverlay
	{
		public GLib.Direction m_orientation;
		public GLib.Vector2i m_position;
		public bool display = false;

		public static Color overlayColor = new Color(1, 1, 1, 0.5f);

		public WallOverlay()
		{
		}

	}

}
