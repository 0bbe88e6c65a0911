/*
 * A level variant of the same drag-to-align tutorial. Awake caches InGame, Start reads the level
 * number and applies a random starting twist, and Update turns this object against the drag on
 * both axes while the pieces turn with it. Each frame deltaXY measures how far this object's own x
 * and y angles are from zero; that value sizes the help bar and decides completion, without
 * reference to the pieces. A timer started by the first drag shows help once after five seconds
 * unsolved. Completion, reached by alignment or by SkipPlay, runs AfterComplete once to reset,
 * animate, save and notify InGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;
using System.Linq;

public class TeachRotater2 : MonoBehaviour
{
    [SerializeField]
    private float rotationSensitivity;

    public bool checkFlag; //根据圆点的经纬度来判断是否完成游戏
    public bool checkComplete; //是否开始完成游戏所有的效果
    public bool effect; //处在完成游戏效果状态
    public bool movingFlag; //是否回转过
    /// <summary>
    /// Makes the five-second help prompt fire only once.
    /// </summary>
    public bool helpFlag; //是否帮忙演示的动画已经开始了
    private GameObject[] pieces; //存储元件 fish :: which contains axis 
    private int rotatinBasedOnEurlerAngle; //根据欧拉角旋转为1 根据四色旋转为2
    private int levelName; //当前的关卡名
    private float horizontal; //鼠标水平方向上的动作
    private float Vertical; //鼠标左右方向上的动作

    private float runningTime; //设定一个运行时间来判断是否该帮助模式

    [SerializeField]
    public Vector3 rotation;

    public Material testMat;

    private float xValue = 1;

    private GameObject mainCamera;

    private bool helpTurning; //帮助演示的回转中

    /// <summary>
    /// Cached in Awake, which runs before Start and Update, so per-frame calls reuse it.
    /// </summary>
    InGame inGame;

    /// <summary>
    /// Written each frame by CountDeltaXY before ChangeHelpRoll and isComplete read it.
    /// </summary>
    private float deltaXY;

    void Start()
    {
        GetTeachLevelName();
        RandomPositioning();
        FindObjectOfType<AudioControl>().ChangeJudgeMusic();
        FindObjectOfType<InGame>().PanelFadeOut();
    }

    void Awake()
    {
        checkFlag = false;
        checkComplete = false;
        effect = false;
        horizontal = 0f;
        Vertical = 0f;
        runningTime = 0;
        movingFlag = false;
        helpFlag = false;
        Input.multiTouchEnabled = false;

        inGame = FindObjectOfType<InGame>();
        inGame.ChangeTagInGamePlay("#Art of paper");
    }

    void Update()
    {
        if (!checkFlag && !EventSystem.current.IsPointerOverGameObject())
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    if (Input.touchCount > 0)
                    {
                        if (Input.GetTouch(0).phase == TouchPhase.Moved)
                        {
                            // The timer starts only on the first drag frame; from then on the
                            // block near the end of Update keeps it counting.
                            if (runningTime == 0)
                            {
                                runningTime += Time.deltaTime;  //准备判断是否该帮助模式
                            }
                            inGame.TipsTextUnable();
                            movingFlag = true;
                            // Both axes drive the turn on every level here.
                            horizontal = Input.GetAxis("Mouse X");
                            Vertical = Input.GetAxis("Mouse Y");
                            positionChanging(horizontal, Vertical);
                        }
                    }
                    else
                    {
                        horizontal = Mathf.Lerp(horizontal, 0, 5f * Time.deltaTime);
                        Vertical = Mathf.Lerp(Vertical, 0, 5f * Time.deltaTime);
                        if (System.Math.Abs(horizontal) < 0.03)
                            horizontal = 0;
                        if (System.Math.Abs(Vertical) < 0.03)
                            Vertical = 0;
                        // Coasting goes on only while both axes are nonzero; otherwise movingFlag
                        // falls back to helpTurning and the completion check can run.
                        if (horizontal != 0 && Vertical != 0)
                        {
                            positionChanging(horizontal, Vertical);
                        }
                        else
                        {
                            movingFlag = helpTurning;
                        }
                    }
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    if (Input.GetMouseButton(0))
                    {
                        if (runningTime == 0)
                        {
                            runningTime += Time.deltaTime;  //准备判断是否该帮助模式
                        }
                        inGame.TipsTextUnable();
                        movingFlag = true;
                        horizontal = Input.GetAxis("Mouse X");
                        Vertical = Input.GetAxis("Mouse Y");
                        positionChanging(horizontal, Vertical);
                    }
                    else
                    {
                        horizontal = Mathf.Lerp(horizontal, 0, 5f * Time.deltaTime);
                        Vertical = Mathf.Lerp(Vertical, 0, 5f * Time.deltaTime);
                        if (System.Math.Abs(horizontal) < 0.03)
                            horizontal = 0;
                        if (System.Math.Abs(Vertical) < 0.03)
                            Vertical = 0;
                        if (horizontal != 0 && Vertical != 0)
                        {
                            positionChanging(horizontal, Vertical);
                        }
                        else
                        {
                            movingFlag = helpTurning;
                        }
                    }
                    break;
            }
        }

        // Computed after any input step, so the help bar and the check both see the angle after
        // this frame's turn.
        deltaXY = CountDeltaXY();

        ChangeHelpRoll();

        if (!movingFlag)
        {
            if (isComplete())
                checkFlag = true;
            // checkComplete is set before AfterComplete's first yield, so only one copy starts.
            if (checkFlag && !checkComplete)
                StartCoroutine("AfterComplete");
            if (checkComplete && effect && xValue > -1)
            {
                xValue -= 2 * Time.deltaTime;
                AfterCompleteEffect();
            }
        }

        // Once started, the timer counts until the puzzle is solved.
        if (runningTime > 0 && !checkFlag)
        {
            runningTime += Time.deltaTime;  //准备判断是否该帮助模式
        }

        // If the first drag happens at 1 s, help shows at about 6 s unless the puzzle is solved
        // first.
        if (runningTime > 5 && !helpFlag)
        {
            inGame.HelpShow();
            helpFlag = true;
        }
    }

    /*====================================启动游戏判断=======================================*/
    void RotatingChildObjects(float horizontal, float Vertical)
    {
        for (int i = 0; i < pieces.Length; i++)
        {
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.up, horizontal * Time.deltaTime * rotationSensitivity);
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.right, Vertical * Time.deltaTime * rotationSensitivity);
            float z_rol = this.transform.eulerAngles.z - pieces[0].transform.eulerAngles.z;
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.forward, z_rol * Time.deltaTime);
        }
    }

    float CountDeltaXY()
    {
        // Folds each angle to its distance from zero: x 355 gives 5, and with y 3 the sum is 8.
        float minus_x = System.Math.Abs(this.transform.eulerAngles.x);
        float minus_y = System.Math.Abs(this.transform.eulerAngles.y);
        minus_x = minus_x > 180 ? (360 - minus_x) : minus_x;
        minus_y = minus_y > 180 ? (360 - minus_y) : minus_y;

        return minus_x + minus_y;
    }

    bool isComplete()
    {
        // Under 10 combined degrees counts as solved, so the x 355, y 3 case above passes. Mode 1
        // makes AfterComplete run the reset tweens.
        if (deltaXY < 10) /// 180 --> 360 --> 0
        {
            rotatinBasedOnEurlerAngle = 1;
            return true;
        }
        return false;
    }

    void positionChanging(float horizontal, float Vertical)
    {
        this.transform.RotateAround(this.transform.position, Vector3.up, -horizontal * Time.deltaTime * rotationSensitivity);
        this.transform.RotateAround(this.transform.position, Vector3.right, -Vertical * Time.deltaTime * rotationSensitivity);

        RotatingChildObjects(horizontal, Vertical);
    }

    /*====================================随机化动态关卡开始=======================================*/
    private void RandomPositioning()
    {
        float z_pos_rdm;
        float origin_h = 0;
        float origin_v = 0;

        pieces = GameObject.FindGameObjectsWithTag("fish");      //find LineObjects(fish)  
        // Nearest first, so pieces[0], which the z correction reads, is the closest piece.
        pieces = pieces.OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).ToArray();
        for (int i = 0; i < pieces.Length; i++)  //different z position
        {
            // Integer Random.Range excludes 8, giving z from -0.08 to 0.07.
            z_pos_rdm = Random.Range(-8, 8) / 100.0f;
            pieces[i].transform.position = new Vector3(pieces[i].transform.position.x, pieces[i].transform.position.y, (z_pos_rdm));
        }

        // Integer division happens before assignment: 100–179 over 18 gives 5 to 9, and 300–319
        // gives 16 or 17. positionChanging then scales these by deltaTime and sensitivity.
        origin_h = Random.Range(100, 180) / 18;
        origin_v = Random.Range(300, 320) / 18;

        positionChanging(origin_h, origin_v);
    }

    /*====================================关卡成功效果=======================================*/
    IEnumerator AfterComplete()
    {
        if (!checkComplete)
        {
            if (rotatinBasedOnEurlerAngle == 1)
            {
                for (int i = 0; i < pieces.Length; i++)
                {
                    iTween.RotateTo(pieces[i], iTween.Hash("x", 0, "y", 0, "z", 0, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc));
                }
                // Only this tween names a callback, so the spread animation runs once, after the
                // one-second reset.
                iTween.RotateTo(this.gameObject, iTween.Hash("x", 0, "y", 0, "z", 0, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc, "oncomplete", "onObjectRotateResetComplete"));
            }

            checkComplete = true;

            yield return new WaitForSeconds(1.0f);

            GameObject audio = new GameObject();  //audio sound effect
            audio.AddComponent<AudioSource>();
            AudioSource sound = audio.GetComponent<AudioSource>();
            sound.clip = Resources.Load<AudioClip>("prefabs/complete");
            sound.Play();

            // Needs an object tagged "animation" with both an Animation and a ToolTilePanel.
            GameObject animate = GameObject.FindGameObjectWithTag("animation");
            animate.GetComponent<Animation>().Play();

            yield return new WaitForSeconds(1.0f);
            animate.GetComponent<Animation>().Stop();
            animate.GetComponent<ToolTilePanel>().HideNow();
            effect = true;
            AfterCompleteSave();
            inGame.TeachLevelCompletedTwo();
        }
    }

    private void onObjectRotateResetComplete()
    {
        for (int i = 0; i < pieces.Length; i++)
        {
            // Each piece is pushed 1.2× outward in x and y, then settles in tiers by index;
            // because of the nearest-first order, the closest third is quickest.
            iTween.MoveTo(pieces[i], iTween.Hash("x", pieces[i].transform.position.x * 1.2, "y", pieces[i].transform.position.y * 1.2, "z", pieces[i].transform.position.z, "time", 0.2f, "easeType", iTween.EaseType.easeOutCirc));
            if (i < pieces.Length / 3)
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.4f, "easeType", iTween.EaseType.easeOutQuint, "delay", 0.2f));
            }
            else if (i < pieces.Length * 2 / 3)
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.5f, "easeType", iTween.EaseType.easeOutQuint, "delay", 0.3f));
            }
            else
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.6f, "easeType", iTween.EaseType.easeOutQuint, "delay", 0.4f));
            }
        }
    }

    /* ====================================== Load & Save ========================================= */
    public void AfterCompleteSave()   // save the complete flag of the level
    {
        int nameNum = 0;
        Regex nameRegex = new Regex(@"\D*");
        string nameOfLevel = SceneManager.GetActiveScene().name;
        // Keeps only the digits of the scene name; a name without digits makes int.Parse throw.
        nameNum = int.Parse(nameRegex.Replace(nameOfLevel, ""));
        PlayerPrefs.SetInt("LastCompleteLevel", nameNum);
        // For level 2 this writes key "3" as 1 and "Img1" as 1.
        PlayerPrefs.SetInt((nameNum + 1).ToString(), 1);
        PlayerPrefs.SetInt("Img" + (nameNum - 1), 1);
        PlayerPrefs.Save();
    }

    private bool GetCompleteFlag()
    {
        // Parses the whole scene name as is, so it succeeds only for an all-digit name.
        if (PlayerPrefs.GetInt((int.Parse(SceneManager.GetActiveScene().name) + 1).ToString()) == 1)
        {
            return true;
        }
        return false;
    }

    private void AfterCompleteEffect()
    {
    }

    /* =========================================================== */
    public void HelpPositionRestore()
    {
        // Pauses the completion check during the one-second turn to the fixed demo pose.
        helpTurning = true;
        movingFlag = true;
        iTween.RotateTo(this.gameObject, iTween.Hash("x", -18, "y", -20, "z", -12, "time", 1f, "easeType", iTween.EaseType.easeOutQuint, "oncomplete", "onResetComplete"));
        for (int i = 0; i < pieces.Length; i++)
        {
            iTween.RotateTo(pieces[i], iTween.Hash("x", -1, "y", 10, "z", -19, "time", 1f, "easeType", iTween.EaseType.easeOutQuint));
        }

    }

    private void GetTeachLevelName()
    {
        Regex nameRegex = new Regex(@"\D*");
        string checkThelevelName = SceneManager.GetActiveScene().name;

        levelName = int.Parse(nameRegex.Replace(checkThelevelName, ""));
        PlayerPrefs.SetInt("TeachLevel", levelName);
    }
    private void onResetComplete()
    {
        // Named as the oncomplete callback in HelpPositionRestore; clearing both flags lets Update
        // check completion again.
        helpTurning = false;
        movingFlag = false;
    }

    private void ChangeHelpRoll()
    {
        // Passes the folded angle sum each frame; how it maps to bar size is decided by InGame.
        inGame.UpdateHelpBarSize(deltaXY);
    }

    /// <summary>
    /// Marks the level solved without alignment. With movingFlag false and checkFlag true, the next
    /// Update starts AfterComplete, and mode 1 makes it run the reset tweens. checkFlag also stops
    /// drag input and the help timer.
    /// </summary>
    public void SkipPlay()
    {
        movingFlag = false;
        checkFlag = true;
        rotatinBasedOnEurlerAngle = 1;
    }
}
