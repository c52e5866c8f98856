/*
 * Runs a timed game in which one of 16 tile buttons is the right one and behaves slightly
 * differently from the others. StartGame resets lives and score and starts the NewLevel coroutine.
 * Each level picks the tile, wires every button to AddScore or Wrong, drains the time bar, and
 * starts one effect that sets the tile apart by motion, scale, rotation, transparency or text.
 * SaveInit records each tile's layout once, so each level and each effect cycle can restore it
 * with RecoverInit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Unique : MonoBehaviour
{

    public Text Score;
    public Text BestScore;
    public GameObject StartButton;
    public GameObject AgainButton;
    public GameObject Content;
    /// <summary>
    /// The three life icons; while lives remain, HPS[hp - 1] is the highest one shown.
    /// </summary>
    public GameObject[] HPS;

    [Space(20)]
    public RectTransform TimeLine;
    /// <summary>
    /// SetDifficulty overwrites this at the start of every level, so any value set in the Inspector
    /// only lasts until the first level.
    /// </summary>
    public float countTime;

    [Space(20)]
    public float gridTime;
    /// <summary>
    /// Must hold at least 16 tiles, each with an Image, a Button and a child named "Text".
    /// </summary>
    public RectTransform[] Grids;

    /// <summary>
    /// Set to false when a level's effect starts and to true by AddScore or GameOver, which ends
    /// the while loops in the effect coroutines.
    /// </summary>
    bool levelComplete;

    /// <summary>
    /// Index 0 is played on a correct pick and index 1 on a wrong one, so this object needs at
    /// least two AudioSource components.
    /// </summary>
    AudioSource[] audioSources;

    int score;
    int bestScore;
    /// <summary>
    /// moveTime, fadeA and scale are set in SetDifficulty and read by the Move, FadeIn and Scale
    /// effects.
    /// </summary>
    float moveTime;
    float fadeA;
    float scale;
    int hp;

    /// <summary>
    /// Snapshot of each tile's starting state, filled once by SaveInit.
    /// </summary>
    Vector3[] gridsPosition = new Vector3[16];
    Quaternion[] gridsRotation = new Quaternion[16];
    Color[] gridsColor = new Color[16];

    // Use this for initialization
    void Start()
    {
        audioSources = transform.GetComponents<AudioSource>();

        // PlayerPrefs returns 0 when the key has never been saved.
        bestScore = PlayerPrefs.GetInt("BestScore");

        BestScore.text = "Best Score:" + bestScore;

        // Must run before any tween moves the tiles, so the snapshot holds the layout from the
        // scene.
        SaveInit();

        StartButton.SetActive(true);
        AgainButton.SetActive(false);
        Content.SetActive(false);

        hp = 3;
        HPS[0].SetActive(false);
        HPS[1].SetActive(false);
        HPS[2].SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // The bar width reaches exactly 0 when its linear tween completes.
        if (TimeLine.sizeDelta.x == 0 || hp == 0)
        {
            GameOver();
        }
    }

    void SaveInit()
    {
        for (int i = 0; i < 16; i++)
        {
            gridsPosition[i] = Grids[i].localPosition;
            gridsRotation[i] = Grids[i].localRotation;
            gridsColor[i] = Grids[i].GetComponent<Image>().color;
        }
    }
    /// <summary>
    /// Undoes the effects of the last level: position, rotation, colour (including FadeIn alpha),
    /// text and scale.
    /// </summary>
    void RecoverInit()
    {
        for (int i = 0; i < 16; i++)
        {
            Grids[i].localPosition = gridsPosition[i];
            Grids[i].localRotation = gridsRotation[i];
            Grids[i].GetComponent<Image>().color = gridsColor[i];
            Grids[i].Find("Text").GetComponent<Text>().text = string.Empty;
            Grids[i].localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Hooked up as a button handler; it serves for both the first game and any later game.
    /// </summary>
    public void StartGame()
    {
        hp = 3;
        HPS[0].SetActive(true);
        HPS[1].SetActive(true);
        HPS[2].SetActive(true);

        score = 0;
        Score.text = score.ToString();
        BestScore.text = "Best Score:" + bestScore;

        StartButton.SetActive(false);
        AgainButton.SetActive(false);
        Content.SetActive(true);

        StopAllCoroutines(); //上一局的关卡协程
        // NewLevel runs as a coroutine because it waits 0.1 s between resetting the time bar and
        // starting to shrink it.
        StartCoroutine(NewLevel());
    }
    void GameOver()
    {
        HPS[0].SetActive(false);
        HPS[1].SetActive(false);
        HPS[2].SetActive(false);
        levelComplete = true;
        // Kills every running tween, including the time-bar tween, so a finished game does not
        // keep animating.
        DOTween.Clear();
        StartButton.SetActive(false);
        AgainButton.SetActive(true);
        Content.SetActive(false);

        // bestScore is only raised in AddScore, so this saves the highest score seen so far.
        PlayerPrefs.SetInt("BestScore", bestScore);
    }
    void Wrong()
    {
        audioSources[1].Play();
        hp--;
        // hp is decremented first, so with hp 3 this hides HPS[2]. When hp reaches 0, HPS[0] is
        // hidden and Update ends the game.
        HPS[hp].SetActive(false);
    }

    void AddScore()
    {
        // Each correct pick restores one life, capped at 3. For example, hp 2 becomes 3 and HPS[2]
        // is shown again; hp 3 becomes 4, is clamped back to 3, and HPS[2] stays shown.
        hp++;
        if (hp > 3) hp = 3;
        HPS[hp - 1].SetActive(true);

        audioSources[0].Play();
        score++;
        Score.text = score.ToString();
        if (score > bestScore)
        {
            bestScore = score;
            BestScore.text = "Best Score:" + bestScore;
        }
        levelComplete = true;
        // Stops the current effect coroutine (and any NewLevel still waiting) before the next
        // level starts.
        StopAllCoroutines();
        StartCoroutine(NewLevel());
    }
    /// <summary>
    /// Integer division keeps score / 100 at 0 for scores below 100 and score / 200 at 0 below 200.
    /// So for scores up to 50: countTime = 5, moveTime = 0.6 * gridTime, fadeA = 0.5 and scale =
    /// 0.3. Above 50, the fixed values below apply.
    /// </summary>
    void SetDifficulty()
    {
        countTime = 5 - score / 100; //越来越快
        moveTime = gridTime * (6 - score / 100) / 10; //越来越短

        fadeA = 0.5f + 5 * (score / 200); //越来越大的透明度
        scale = 0.3f - 5 * (score / 200); //越来越小的缩放因子
        if (score > 50)
        {
            moveTime = gridTime * 5.5f / 10;
            fadeA = 0.75f;
            scale = 0.05f;
            countTime = 2.5f;
        }
    }

    IEnumerator NewLevel()
    {
        SetDifficulty();
        // Clears tweens from the previous level before RecoverInit, so no tween keeps writing to a
        // tile after it is reset.
        DOTween.Clear();
        RecoverInit();

        // Refills the time bar to full width; the linear tween then takes countTime seconds to
        // reach 0, which triggers GameOver in Update.
        TimeLine.sizeDelta = new Vector2(1080f, 20f);
        yield return new WaitForSeconds(0.1f);
        TimeLine.DOSizeDelta(new Vector2(0f, 20f), countTime).SetEase(Ease.Linear);

        int one = Random.Range(0, 16);
        for (int i = 0; i < 16; i++)
        {
            // Removing old listeners first prevents a tile from firing both AddScore and Wrong
            // after it changes role between levels.
            Grids[i].GetComponent<Button>().onClick.RemoveAllListeners();
            if (i == one)
            {
                Grids[i].GetComponent<Button>().onClick.AddListener(() => AddScore());
            }
            else
            {
                Grids[i].GetComponent<Button>().onClick.AddListener(() => Wrong());
            }
        }

        // Random.Range with ints excludes the upper bound, so level is 1 to 13 and each value has
        // a case.
        int level = Random.Range(1, 14);
        // Reset before starting the effect so its while loop runs.
        levelComplete = false;
        switch (level)
        {
            case 1:
                StartCoroutine(Scale1(one));
                break;
            case 2:
                StartCoroutine(Scale2(one));
                break;
            case 3:
                StartCoroutine(MoveX(one));
                break;
            case 4:
                StartCoroutine(MoveMX(one));
                break;
            case 5:
                StartCoroutine(MoveY(one));
                break;
            case 6:
                StartCoroutine(MoveMY(one));
                break;
            case 7:
                FadeIn(one);
                break;
            case 8:
                Text1(one);
                break;
            case 9:
                Text2(one);
                break;
            case 10:
                Text3(one);
                break;
            case 11:
                StartCoroutine(RotateM180(one));
                break;
            case 12:
                StartCoroutine(Rotate180(one));
                break;
            case 13:
                Number1(one);
                break;
            default:
                Rotate180(one);
                break;
        }

    }
    IEnumerator Rotate180(int one)
    {
        while (!levelComplete)
        {
            // Resets rotation before each cycle, so every tween turns from the starting angle. The
            // chosen tile is sent to -180 on z and the others to 180, so it turns the opposite
            // way.
            RecoverInit();
            for (int i = 0; i < 16; i++)
            {
                if (i == one)
                {
                    Grids[i].DOLocalRotate(new Vector3(0, 0, -180), gridTime);
                }
                else
                {
                    Grids[i].DOLocalRotate(new Vector3(0, 0, 180), gridTime);
                }
            }
            // The rotation takes gridTime; waiting twice that holds the turned pose before the
            // next reset.
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }
    IEnumerator RotateM180(int one)
    {
        while (!levelComplete)
        {
            RecoverInit();
            for (int i = 0; i < 16; i++)
            {
                if (i == one)
                {
                    Grids[i].DOLocalRotate(new Vector3(0, 0, 180), gridTime);
                }
                else
                {
                    Grids[i].DOLocalRotate(new Vector3(0, 0, -180), gridTime);
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }

    IEnumerator MoveX(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    // The target position is read when the sequence is built. The tile ends back
                    // where it started, so each cycle uses the same base position. The chosen tile
                    // moves out and back over gridTime / 2 each way.
                    seq.Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x + 30, gridTime / 2))
                    .Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x, gridTime / 2));
                }
                else
                {
                    // Other tiles use a different rhythm: out over moveTime and back over gridTime
                    // - moveTime. At the base difficulty, that is 0.6 and 0.4 of gridTime, so the
                    // total matches the chosen tile but the timing differs.
                    seq.Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x + 30, moveTime))
                   .Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x, gridTime - moveTime));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }

    IEnumerator MoveMX(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    seq.Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x - 30, gridTime / 2))
                    .Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x, gridTime / 2));
                }
                else
                {
                    seq.Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x - 30, moveTime))
                    .Append(Grids[i].DOLocalMoveX(Grids[i].localPosition.x, gridTime - moveTime));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }

    IEnumerator MoveY(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    seq.Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y + 30, gridTime / 2))
                    .Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y, gridTime / 2));
                }
                else
                {
                    seq.Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y + 30, moveTime))
                    .Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y, gridTime - moveTime));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }
    IEnumerator MoveMY(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    seq.Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y - 30, gridTime / 2))
                    .Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y, gridTime / 2));
                }
                else
                {
                    seq.Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y - 30, moveTime))
                    .Append(Grids[i].DOLocalMoveY(Grids[i].localPosition.y, gridTime - moveTime));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }

    /// <summary>
    /// Only the chosen tile's alpha changes, to fadeA; RecoverInit gave the other tiles their saved
    /// colours.
    /// </summary>
    void FadeIn(int one)
    {
        Grids[one].GetComponent<Image>().color = new Color(gridsColor[one].r, gridsColor[one].g, gridsColor[one].b, fadeA);
    }

    /// <summary>
    /// The chosen tile shows str1 and the other 15 show str2.
    /// </summary>
    void Text(int one, string str1, string str2)
    {
        for (int i = 0; i < 16; i++)
        {
            if (i == one)
            {
                Grids[i].Find("Text").GetComponent<Text>().text = str1;
            }
            else
            {
                Grids[i].Find("Text").GetComponent<Text>().text = str2;
            }
        }
    }
    void Text1(int one) //日曰
    {
        Text(one, "日", "曰");
    }
    void Text2(int one)//士土
    {
        Text(one, "士", "土");
    }
    void Text3(int one) //已己
    {
        Text(one, "已", "己");
    }
    void Text4(int one)//日曰
    {
        Text(one, "曰", "日");
    }
    void Text5(int one)//士土
    {
        Text(one, "土", "士");
    }
    void Text6(int one) //已己
    {
        Text(one, "己", "已");
    }
    /// <summary>
    /// The other tiles show a multiple of a between a and 9a.
    /// </summary>
    void Number1(int one)
    {
        int a = Random.Range(2, 10);
        for (int i = 0; i < 16; i++)
        {
            if (i == one)
            {
                // Random.Range(1, a) gives 1 to a-1, so this number is never a multiple of a. For
                // example, with a = 4, 7 * 4 + 3 = 31 is not divisible by 4.
                Grids[i].Find("Text").GetComponent<Text>().text = (Random.Range(1, 10) * a + Random.Range(1, a)).ToString();
            }
            else
            {
                Grids[i].Find("Text").GetComponent<Text>().text = (Random.Range(1, 10) * a).ToString();
            }
        }
    }

    /// <summary>
    /// The chosen tile grows to 1 + scale while the others shrink to 1 - scale, for example 1.3 and
    /// 0.7 at scale 0.3. All tiles return to 1 within gridTime.
    /// </summary>
    IEnumerator Scale1(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    seq.Append(Grids[i].DOScale(1 + scale, gridTime / 2))
                    .Append(Grids[i].DOScale(1, gridTime / 2));
                }
                else
                {
                    seq.Append(Grids[i].DOScale(1 - scale, gridTime / 2))
                      .Append(Grids[i].DOScale(1, gridTime / 2));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }

    /// <summary>
    /// The same as Scale1 with the directions swapped: the chosen tile shrinks while the others
    /// grow.
    /// </summary>
    IEnumerator Scale2(int one)
    {
        while (!levelComplete)
        {
            for (int i = 0; i < 16; i++)
            {
                Sequence seq = DOTween.Sequence();
                if (i == one)
                {
                    seq.Append(Grids[i].DOScale(1 - scale, gridTime / 2))
                    .Append(Grids[i].DOScale(1, gridTime / 2));
                }
                else
                {
                    seq.Append(Grids[i].DOScale(1 + scale, gridTime / 2))
                    .Append(Grids[i].DOScale(1, gridTime / 2));
                }
            }
            yield return new WaitForSeconds(gridTime * 2f);
        }
    }
}
