/*
 * Debug component that tilts its object with the horizontal and vertical axes and recolours its
 * material for each action input.
 */
using UnityEngine;

public class InputTest : MonoBehaviour
{
    private float rotSpeed = 50;

    private Renderer rend;

    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (App.input.GetAxis(Axis.Horizontal) != 0)
        {
            // At full axis this turns 50 degrees per second, with the horizontal yaw negated.
            transform.Rotate(0, -Time.deltaTime * rotSpeed * App.input.GetAxis(Axis.Horizontal), 0);
        }
        
        if (App.input.GetAxis(Axis.Vertical) != 0)
        {
            transform.Rotate(Time.deltaTime * rotSpeed * App.input.GetAxis(Axis.Vertical), 0, 0);
        }

        if (App.input.GetAxis(Axis.Jump) != 0)
        {
            // sharedMaterial changes the material asset itself, so every renderer that uses it
            // changes colour; when several inputs are held, the later checks in this method win.
            rend.sharedMaterial.SetColor("_Color", Color.blue);
        }
        
        if (App.input.GetAxis(Axis.Dig) != 0)
        {
            rend.sharedMaterial.SetColor("_Color", Color.red);
        }
        
        if (App.input.GetAxis(Axis.Throw) != 0)
        {
            rend.sharedMaterial.SetColor("_Color", Color.green);
        }
        
        if (App.input.GetButtonDown(Axis.Do))
        {
            rend.sharedMaterial.SetColor("_Color", Color.magenta);
        }
        
        if (App.input.GetButtonDown(Axis.Menu))
        {
            rend.sharedMaterial.SetColor("_Color", Color.white);
        }
    }
}
