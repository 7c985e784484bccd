/*
 * Groups a janitor behavior's state into public fields with no constructor or logic, so every
 * field starts at its type default (zero, false or null) and changes only when outside code writes
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    public class BehaviorJanitorStateData
    {
        public BehaviorJanitorState m_janitorState;
        public float m_timeInState;
        public GLib.EntityIDPointer<Room> m_room;
        public GLib.EntityIDPointer<TileObject> m_object;
        public GLib.Vector2i m_reservedTile;
        public float m_cleaningTime;
        public float m_workingTime;
        public float m_idleTime;
        public GLib.EntityIDPointer<TileObject> m_cart;
        public GLib.EntityIDPointer<GLib.Entity> m_currentVisitor;
        public GLib.Vector2i m_cartHomeTile;
        public int m_cartHomeFloorIndex;
        public GLib.Direction m_cartHomeOrientation;
        public bool m_cartAvailable;
        public bool m_bookmarked;
        public bool m_finished;
        public bool m_hadLunch;
        public bool m_hadBreak;
        public bool m_forceTileSelection;
        public bool m_usingComputer;
        /// <summary>
        /// This list has no initializer, so it stays null until a caller assigns one, and any code
        /// reading it before then must allow for null.
        /// </summary>
        public List<GLib.EntityIDPointer<Room>> m_assignedRooms;
    }
}
