/*
 * Builds an 11×11 grid of tiles by cloning the object's first child and binding each tile to
 * GlobalData.Instance.Maps[i, j]. The map can then be dragged with the left mouse button each
 * frame.
 */
using Script.Global;
using UnityEngine;

public class Map : MonoBehaviour
{
    public Vector2 moveSpeed = new Vector2(30,30);
    private int size;
    // Start is called before the first frame update
    void Start()
    {
        // Integer division gives size / 2 = 5, so tile positions run from −5 to 5 on each axis,
        // centered on the origin.
        size = 11;
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                GameObject go;
                if (i == 0 && j == 0)
                {
                    //第一个瓦片
                    go = transform.GetChild(i).gameObject;
                }
                else
                {
                    //克隆瓦片
                    go = Instantiate(transform.GetChild(0).gameObject);
                }
                //设置位置
                go.transform.position = new Vector3(i - size / 2, j - size / 2, 0);
                go.transform.SetParent(transform);
                //获取prefabs上的tile脚本，获取瓦片数据，并赋值
                var tile = go.GetComponent<Tile>();
                var tileInfo = GlobalData.Instance.Maps[i, j];
                tile.Info = tileInfo;
            }
        }
    }

    private void LateUpdate()
    {
        DragMove();
    }

    private void DragMove()
    {
        //拖动地图
        if (Input.GetMouseButton(0))
        {
            // The mouse delta is negated here and again in the vector, so the map follows the
            // cursor; 0.02 scales moveSpeed down.
            var speedX = -Input.GetAxis("Mouse X") * moveSpeed.x * 0.02f;
            var speedY = -Input.GetAxis("Mouse Y") * moveSpeed.y * 0.02f;
            Vector3 direct = new Vector3(-speedX, -speedY, 0);
            transform.Translate(direct);
        }
    }
}
