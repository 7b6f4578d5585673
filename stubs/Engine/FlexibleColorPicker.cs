// Stand-in for the FlexibleColorPicker asset (a third-party colour picker): its colour only.
using UnityEngine;

public class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;
}
