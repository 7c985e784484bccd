/*
 * Holds references to a preview icon and a lock icon; Start is empty.
 */
using Solrelix;
using UnityEngine;

public class PrefabRoomButtonController : MonoBehaviour
{
    public GameObject m_iconMainPreview;
    public GameObject m_iconLock;

    private void Start()
    {

    }
}
