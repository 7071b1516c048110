using UnityEngine;

/// <summary>
/// Shows one child icon per held block. GdGame clamps BlockCount to 0..3, so three icons cover
/// every value.
/// </summary>
public class Inventory : MonoBehaviour
{
    private GameObject block1;
    private GameObject block2;
    private GameObject block3;


    // Start is called before the first frame update
    void Start()
    {
        block1 = transform.Find("block1").gameObject;
        block2 = transform.Find("block2").gameObject;
        block3 = transform.Find("block3").gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        var blocks = App.game.BlockCount;

        block1.SetActive(blocks > 0);
        block2.SetActive(blocks > 1);
        block3.SetActive(blocks > 2);
    }
}
