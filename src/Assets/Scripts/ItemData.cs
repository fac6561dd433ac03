/// <summary>
/// Item definition with type, shop price, limit and the count a player holds. TitleData pairs a
/// title name with a star value.
/// </summary>
public class ItemData
{
    public int itemID;
    public string name = string.Empty;
    public string icon = string.Empty;
    public int type;            //0 道具 1 服装 2 宠物
    public string desc = string.Empty;
    public int max;
    public int price;
    public int title;           //购买需要的称号
    public int count;
}

public class TitleData
{
    public int titleID;
    public string name = string.Empty;
    public int star;
}
