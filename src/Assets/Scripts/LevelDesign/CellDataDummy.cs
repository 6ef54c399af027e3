/*
 * Empty marker component that runs in edit mode and is selected instead of its children in the
 * Scene view.
 */
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
  [ExecuteInEditMode]
  [SelectionBase]
  public class CellDataDummy : MonoBehaviour
  {
  }
}
