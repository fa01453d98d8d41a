public class TileInfo
{
    //等级
    public int Grade;

    //拥有者
    public int Owner;

    //类型
    public int Type;
}
