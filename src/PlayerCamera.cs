/*
 * Recomputes the camera's 2D world-space bounding box every frame and exposes it through a static
 * instance.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PlayerCamera : MonoBehaviour
{
  public static PlayerCamera Inst;

  private Camera m_Camera;
  private AABB m_AABB;

  private void Awake()
  {
    Inst = this;
    m_Camera = GetComponent<Camera>();
  }

  private void Update()
  {
    m_AABB = MathUtility.Camra2DWorldAABB(m_Camera);
  }

  public AABB WorldAABB { get { return m_AABB; } }
}
