/*
 * Sets menuToggle to false on the CarController of the object tagged car.
 */
using UnityEngine;

public class ResumeScript : MonoBehaviour
{

    public void resumeButton()
    {
        GameObject.FindWithTag("car").GetComponent<CarController>().menuToggle = false;
    }
}
