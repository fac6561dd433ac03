/*
 * Spawns visual effect prefabs by enum type and returns the created instance so callers can
 * position or keep it. Most effects are parented under this camera's game object. The Pvp types go
 * under a UI node found by path in Start, so they need Start to have run first. Overloads add a
 * delay through coroutines, or a position given either locally or in screen coordinates converted
 * through this camera.
 */
using UnityEngine;
using System.Collections;

public class EffectManager : MonoBehaviour {
	public static EffectManager instance;

    [HideInInspector]
    public Camera _camera;

    public enum EffectType {
        AnswerRight,
        AnswerWrong,
        Fireworks,
        Rank1,
        Rank2,
        Rank3,
        Gold,
        GoldFlash,
        MainScene,
        Combo3,
        Combo4,
        Combo5,
        Combo6,
        Combo7,
        Combo8,
        Combo9,
        PvpRight,
        PvpWrong,
        PvpQiangdaLeft,
        PvpQiangdaRight,
        PvpTeshuti,
    }

    /// <summary>
    /// Looked up by hierarchy path in Start; a null result leaves Pvp effects without the intended
    /// parent.
    /// </summary>
    GameObject nodeEffect;
    GameObject nodeEffectBg;

    public GameObject prefabAnswerRight;
    public GameObject prefabAnswerWrong;
    public GameObject prefabFireworks;
    public GameObject prefabRank1;
    public GameObject prefabRank2;
    public GameObject prefabRank3;
    public GameObject prefabGold;
    public GameObject prefabGoldFlash;
    public GameObject prefabMainScene;
    /// <summary>
    /// Indexed by the combo level minus 3, so it needs seven entries for Combo3 through Combo9.
    /// </summary>
    public GameObject[] prefabCombo;

    public GameObject prefabUIRight;
    public GameObject prefabUIWrong;
    public GameObject prefabUIQiangdaLeft;
    public GameObject prefabUIQiangdaRight;
    public GameObject prefabUITeshuti;

    void Awake () {
        instance = this;
	}

    void Start () {
        _camera = GetComponent<Camera>();
        nodeEffect = GameObject.Find("UI Root/Anchor/Effect");
        nodeEffectBg = GameObject.Find("UI Bg/Anchor/Effect");
	}
    
	public GameObject playEffect(EffectType type) {
        GameObject effect = null;

        switch (type) {
            case EffectType.AnswerRight:
                // Instantiate then assigning parent keeps the prefab's world transform. The
                // AddChild branches reset the local transform and layer to match the parent.
                effect = Instantiate(prefabAnswerRight);
                effect.transform.parent = gameObject.transform;
                break;
            case EffectType.AnswerWrong:
                effect = Instantiate(prefabAnswerWrong);
                effect.transform.parent = gameObject.transform;
                break;
            case EffectType.Fireworks:
                effect = NGUITools.AddChild(gameObject, prefabFireworks);
                break;
            case EffectType.Rank1:
                effect = Instantiate(prefabRank1);
                effect.transform.parent = gameObject.transform;
                break;
            case EffectType.Rank2:
                effect = Instantiate(prefabRank2);
                effect.transform.parent = gameObject.transform;
                break;
            case EffectType.Rank3:
                effect = Instantiate(prefabRank3);
                effect.transform.parent = gameObject.transform;
                break;
            case EffectType.Gold:
                effect = NGUITools.AddChild(gameObject, prefabGold);
                break;
            case EffectType.GoldFlash:
                effect = NGUITools.AddChild(gameObject, prefabGoldFlash);
                break;
            case EffectType.MainScene:
                effect = NGUITools.AddChild(gameObject, prefabMainScene);
                break;
            case EffectType.Combo3:
            case EffectType.Combo4:
            case EffectType.Combo5:
            case EffectType.Combo6:
            case EffectType.Combo7:
            case EffectType.Combo8:
            case EffectType.Combo9:
                // The enum offset maps each combo type to its slot: Combo5 gives 2, so
                // prefabCombo[2].
                effect = NGUITools.AddChild(gameObject, prefabCombo[(int)type - (int)EffectType.Combo3]);
                break;
            case EffectType.PvpRight:
                effect = NGUITools.AddChild(nodeEffect, prefabUIRight);
                break;
            case EffectType.PvpWrong:
                effect = NGUITools.AddChild(nodeEffect, prefabUIWrong);
                break;
            case EffectType.PvpQiangdaLeft:
                effect = NGUITools.AddChild(nodeEffect, prefabUIQiangdaLeft);
                break;
            case EffectType.PvpQiangdaRight:
                effect = NGUITools.AddChild(nodeEffect, prefabUIQiangdaRight);
                break;
            case EffectType.PvpTeshuti:
                effect = NGUITools.AddChild(nodeEffect, prefabUITeshuti);
                break;
        }

        return effect;
    }

    /// <summary>
    /// A call with only a type resolves to the GameObject-returning overload, so this one runs only
    /// when a delay is passed. A zero delay plays at once, and no instance is returned either way.
    /// </summary>
    public void playEffect(EffectType type, float delay = 0) {
        if (delay == 0) {
            playEffect(type);
        }
        else {
            StartCoroutine(delayPlay(type, delay));
        }
    }

    IEnumerator delayPlay(EffectType type, float delay) {
        yield return new WaitForSeconds(delay);

        playEffect(type);
    }

    /// <summary>
    /// With isScreen, pos is a screen point converted through this camera; its z sets the distance
    /// from the camera. Otherwise pos is a local position relative to the effect's parent.
    /// </summary>
    public GameObject playEffect(EffectType type, Vector3 pos, bool isScreen = false) {
        GameObject effect = playEffect(type);
        if (isScreen) {
            effect.transform.position = _camera.ScreenToWorldPoint(pos);
        }
        else {
            effect.transform.localPosition = pos;
        }

        return effect;
    }

    /// <summary>
    /// The delayed positioned play always treats pos as a local position, because the coroutine
    /// calls the overload with isScreen left false.
    /// </summary>
    public void playEffect(EffectType type, Vector3 pos, float delay) {
        StartCoroutine(delayPlay(type, pos, delay));
    }

    IEnumerator delayPlay(EffectType type, Vector3 pos, float delay) {
        yield return new WaitForSeconds(delay);

        playEffect(type, pos);
    }

    /// <summary>
    /// Only enables or disables this camera's rendering; effects can still be spawned while it is
    /// hidden.
    /// </summary>
    public void show(bool bShow) {
        _camera.enabled = bShow;
    }
}
