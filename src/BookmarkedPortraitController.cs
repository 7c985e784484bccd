/*
 * Tags a portrait button with the bookmarked character it shows, set by the panel each frame.
 */
using UnityEngine;
using UnityEngine.UI;

using GLib;
using Solrelix;

public class BookmarkedPortraitController : MonoBehaviour
{
    public EntityIDPointer<Entity> m_character;

}
