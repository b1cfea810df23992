/*
 * Base component with empty OnEnterUI and OnExitUI hooks for subclasses to override.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIEventListener : MonoBehaviour  {
   public virtual void OnEnterUI() {

   }
   public virtual void OnExitUI() {

   }
}
