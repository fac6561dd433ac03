/*
 * Shows one shared character display: either a single model under the Character node or two
 * opposing models under Pvp11/Left and Pvp11/Right, and never both at once. Awake builds that node
 * tree and hides it, so nothing is visible until show or showPvp11 runs. reset and setModel choose
 * which body and pet children are active. play and playPvp11 only store the requested animation in
 * public fields, and nothing in this class acts on them.
 */
using UnityEngine;

/// <summary>
/// 界面上的人物（和宠物）模型，自带相机。模型用占位子物体表示：
/// Character/boy_cloth3、Character/pet2；PVP 对战时 Pvp11/Left/...、Pvp11/Right/...
/// </summary>
public class CharacterManager : MonoBehaviour
{
    public enum AnimationType
    {
        Idle,
        AnswerRight,
        AnswerWrong,
        Win,
    }

    /// <summary>
    /// Set in Awake, so the last CharacterManager to wake replaces any earlier one.
    /// </summary>
    public static CharacterManager instance;

    private GameObject nodeCharacter;
    private GameObject nodePvp11;
    private GameObject nodeLeft;
    private GameObject nodeRight;

    [HideInInspector]
    public string panelName = string.Empty;            // 显示在哪个界面
    [HideInInspector]
    public AnimationType animationType;                 // 单人的动作
    [HideInInspector]
    public AnimationType animationLeft;                 // PVP 左边的动作
    [HideInInspector]
    public AnimationType animationRight;                // PVP 右边的动作

    void Awake()
    {
        instance = this;
        nodeCharacter = addChild(gameObject, "Character");
        nodePvp11 = addChild(gameObject, "Pvp11");
        nodeLeft = addChild(nodePvp11, "Left");
        nodeRight = addChild(nodePvp11, "Right");
        // Starts hidden, so a newly created manager shows nothing until a panel asks for a
        // character.
        hide();
    }

    public void hide()
    {
        nodeCharacter.SetActive(false);
        nodePvp11.SetActive(false);
    }

    /// <summary>
    /// 在界面上显示人物
    /// </summary>
    public void show(string panelName)
    {
        this.panelName = panelName;
        animationType = AnimationType.Idle;
        // The PVP node is switched off first, which keeps the single view and the two-sided view
        // exclusive.
        nodePvp11.SetActive(false);
        nodeCharacter.SetActive(true);
    }

    /// <summary>
    /// 换成自己的形象
    /// </summary>
    public void reset()
    {
        reset(Global.userData.sex, Global.userData.cloth, Global.userData.pet);
    }

    /// <summary>
    /// 换成指定的形象（sex 1 男）
    /// </summary>
    public void reset(int sex, int cloth, int pet)
    {
        // This only swaps models and does not make the node visible, so show is still needed to
        // display it.
        setModel(nodeCharacter, sex, cloth, pet);
    }

    public void play(AnimationType type)
    {
        animationType = type;
    }

    /// <summary>
    /// PVP 对战界面显示双方
    /// </summary>
    public void showPvp11(string panelName, int sexL, int clothL, int petL, int sexR, int clothR, int petR)
    {
        this.panelName = panelName;
        animationLeft = AnimationType.Idle;
        animationRight = AnimationType.Idle;
        setModel(nodeLeft, sexL, clothL, petL);
        setModel(nodeRight, sexR, clothR, petR);
        nodeCharacter.SetActive(false);
        nodePvp11.SetActive(true);
    }

    public void playPvp11(AnimationType left, AnimationType right)
    {
        animationLeft = left;
        animationRight = right;
    }

    // 节点下只显示该形象的人物和宠物（pet 0 没有宠物）
    void setModel(GameObject node, int sex, int cloth, int pet)
    {
        // Example: sex 1, cloth 3, pet 2 gives children named boy_cloth3 and pet2. Any sex other
        // than 1 gives a girl_ body name.
        string body = (sex == 1 ? "boy" : "girl") + "_cloth" + cloth;
        string petName = "pet" + pet;
        for (int i = 0; i < node.transform.childCount; i++)
        {
            Transform child = node.transform.GetChild(i);
            // Every other child is switched off, so earlier outfits and pets stay in the hierarchy
            // but hidden.
            child.gameObject.SetActive(child.name == body || child.name == petName);
        }
        // A missing model gets an empty child with that name, created active, so the next call
        // finds and reuses it.
        if (node.transform.Find(body) == null)
        {
            addChild(node, body);
        }
        // A pet value of 0 or less never adds a pet child.
        if (pet > 0 && node.transform.Find(petName) == null)
        {
            addChild(node, petName);
        }
    }

    GameObject addChild(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}
