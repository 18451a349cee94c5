using UnityEngine;
using UnityEngine.UI;

public class GasSystem : MonoBehaviour
{
    /// <summary>
    /// Image references only. No behaviour is attached.
    /// </summary>
    public Image forward;
    public Image back;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
