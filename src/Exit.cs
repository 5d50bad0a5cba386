using UnityEngine;

public class Exit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Public so a UI button can call it; Application.Quit is ignored in the Editor.
    /// </summary>
    public void exit()
    {
        Application.Quit();
    }
}
