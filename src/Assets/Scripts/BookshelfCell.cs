/*
 * Holds one shelf row of BookCells and its tag. setTag 0 hides the tag background; 1 and 2 each
 * show one of two sprite-and-label pairs; any other value leaves the tag unchanged.
 */
using UnityEngine;

public class BookshelfCell : MonoBehaviour
{

    public BookCell[] bookCells;
    public UISprite spriteTagBg;
    public UILabel labelTag;

    public void setTag(int tag)
    {
        if (tag == 0)
        {
            spriteTagBg.gameObject.SetActive(false);
        }
        else if (tag == 1)
        {
            spriteTagBg.gameObject.SetActive(true);
            spriteTagBg.spriteName = "推荐1";
            labelTag.text = "校长推荐";
        }
        else if (tag == 2)
        {
            spriteTagBg.gameObject.SetActive(true);
            spriteTagBg.spriteName = "推荐2";
            labelTag.text = "老师推荐";
        }
    }
}
