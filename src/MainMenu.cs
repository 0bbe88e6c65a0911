using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Neither lifecycle hook does any work, so this component has no effect.
/// </summary>
public class MainMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
