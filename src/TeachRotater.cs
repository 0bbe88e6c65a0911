/*
 * Runs a drag-to-align tutorial puzzle. Start reads the level number from the scene name, gathers
 * the tagged pieces nearest first, and applies a level-specific starting twist through
 * positionChanging. Update turns this object against the drag and turns the pieces with it, lets
 * the motion coast after release, and checks alignment only while nothing is moving. A solved
 * check starts AfterComplete once; it resets rotations with iTween, whose callback spreads the
 * pieces, then plays sound and animation, saves progress to PlayerPrefs and notifies InGame. The
 * help turn shares movingFlag and helpTurning with Update, which keeps the check paused until its
 * tween ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// Drives the first tutorial puzzle. Dragging turns this object one way and every "fish" piece the
/// other way. The level is solved once this object's Euler angles come within tolerance of the
/// nearest piece, pieces[0], and the success sequence then runs once.
/// </summary>
public class TeachRotater : MonoBehaviour
{
    /// <summary>
    /// Scales drag input into degrees per second for this object and the pieces; the starting twist
    /// applied in RandomPositioning is scaled by it too.
    /// </summary>
    [SerializeField]
    private float rotationSensitivity;

    public bool checkFlag; //根据圆点的经纬度来判断是否完成游戏
    public bool checkComplete; //是否开始完成游戏所有的效果
    public bool effect; //处在完成游戏效果状态
    public bool movingFlag; //是否回转过
    private GameObject[] pieces; //存储元件 fish :: which contains axis 
    private int rotatinBasedOnEurlerAngle; //根据欧拉角旋转为1 根据四色旋转为2
    private int levelName; //当前的关卡名
    private float horizontal; //鼠标水平方向上的动作
    private float Vertical; //鼠标左右方向上的动作

    private float runningTime; //设定一个运行时间来判断是否该帮助模式

    [SerializeField]
    public Vector3 rotation;

    public Material testMat;

    /// <summary>
    /// Counts down from 1 by 2 per second once the success effect is on, so AfterCompleteEffect is
    /// called for about one second, until this drops to -1 or below.
    /// </summary>
    private float xValue = 1;

    /// <summary>
    /// Looked up only on level 3, where positionChanging aims the pieces at it; on other levels it
    /// stays null.
    /// </summary>
    private GameObject mainCamera;

    /// <summary>
    /// True while the HelpPositionRestore tween runs; Update copies it into movingFlag when there
    /// is no drag or coasting, which keeps the completion check off until onResetComplete clears
    /// it.
    /// </summary>
    private bool helpTurning; //帮助演示的回转中

    void Start()
    {
        // Must run before RandomPositioning and the camera lookup, since both branch on levelName.
        GetTeachLevelName();
        if (levelName == 3)
        {
            mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        }

        // This fills pieces. Update and isComplete read pieces[0] every frame, so the scene needs at
        // least one object tagged "fish".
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
        Input.multiTouchEnabled = false;
    }

    void Update()
    {
        // Input is ignored once the puzzle is solved and while the pointer is over a UI element,
        // so pressing buttons does not turn the puzzle.
        if (!checkFlag && !EventSystem.current.IsPointerOverGameObject())
        {
            // Only mobile players and the Windows and macOS editors read input; on any other
            // platform neither branch runs and nothing can be dragged.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        FindObjectOfType<InGame>().TipsTextUnable();
                        movingFlag = true;
                        switch (levelName)
                        {
                            case 1://only x rotation
                                horizontal = Input.GetAxis("Mouse X");
                                break;
                            case 2://only y rotation
                                Vertical = Input.GetAxis("Mouse Y");
                                break;
                            case 3://x and y rotation
                                // On level 3 a drag counts only when both axes share a sign: X 0.5
                                // with Y 0.2 gives 0.5, while X 0.5 with Y -0.2 gives 0. On this
                                // level positionChanging uses only horizontal.
                                horizontal = Input.GetAxis("Mouse X") * Input.GetAxis("Mouse Y") > 0 ? Input.GetAxis("Mouse X") : 0;
                                Vertical = Input.GetAxis("Mouse X") * Input.GetAxis("Mouse Y") > 0 ? Input.GetAxis("Mouse X") : 0;
                                break;
                        }
                        positionChanging(horizontal, Vertical);
                    }
                }
                else
                {
                    // After release the last speed coasts down. With deltaTime 0.02 the factor is
                    // 0.1, so each frame keeps 90%: 1.0 becomes 0.9, then 0.81, until it drops
                    // below 0.03 and snaps to zero.
                    horizontal = Mathf.Lerp(horizontal, 0, 5f * Time.deltaTime);
                    Vertical = Mathf.Lerp(Vertical, 0, 5f * Time.deltaTime);
                    if (System.Math.Abs(horizontal) < 0.03)
                        horizontal = 0;
                    if (System.Math.Abs(Vertical) < 0.03)
                        Vertical = 0;
                    // Coasting goes on only while both axes are nonzero; otherwise it stops and
                    // movingFlag falls back to helpTurning, which lets the completion check run.
                    if (horizontal != 0 && Vertical != 0)
                    {
                        positionChanging(horizontal, Vertical);
                    }
                    else
                    {
                        movingFlag = helpTurning;
                    }
                }
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                if (Input.GetMouseButton(0))
                {
                    FindObjectOfType<InGame>().TipsTextUnable();
                    movingFlag = true;
                    switch (levelName)
                    {
                        case 1://only x rotation
                            horizontal = Input.GetAxis("Mouse X");
                            break;
                        case 2://only y rotation
                            Vertical = Input.GetAxis("Mouse Y");
                            break;
                        case 3://x and y rotation
                            horizontal = Input.GetAxis("Mouse X") * Input.GetAxis("Mouse Y") > 0 ? Input.GetAxis("Mouse X") : 0;
                            Vertical = Input.GetAxis("Mouse X") * Input.GetAxis("Mouse Y") > 0 ? Input.GetAxis("Mouse X") : 0;
                            break;
                    }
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
            }
        }

        // Alignment is judged only when nothing moves, so passing through the target during a drag
        // or coast does not count.
        if (!movingFlag)
        {
            if (isComplete())
                checkFlag = true;
            // StartCoroutine runs AfterComplete up to its first yield at once, and checkComplete
            // is set before that yield, so later frames do not start a second copy.
            if (checkFlag && !checkComplete)
                StartCoroutine("AfterComplete");
            if (checkComplete && effect && xValue > -1)
            {
                xValue -= 2 * Time.deltaTime;
                AfterCompleteEffect();
            }
        }
    }

    void RotatingChildObjects(float horizontal, float Vertical)
    {
        for (int i = 0; i < pieces.Length; i++)
        {
            // Pieces turn with the drag sign while this object turns with its negation in
            // positionChanging, so the two rotate in opposite directions about the same world
            // axes.
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.up, horizontal * Time.deltaTime * rotationSensitivity);
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.right, Vertical * Time.deltaTime * rotationSensitivity);
            // This is recomputed for each piece, so every piece after the first uses pieces[0]'s
            // angle after it has already been turned this frame. The z correction scales by
            // deltaTime only, not by sensitivity.
            float z_rol = this.transform.eulerAngles.z - pieces[0].transform.eulerAngles.z;
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.forward, z_rol * Time.deltaTime);
        }
    }


    bool isComplete()
    {
        // Euler angles lie between 0 and 360, so a raw gap can look large across the wrap. Folding
        // values above 180 gives the short way round: 350 against 5 gives 345, which folds to 15.
        float minus_x = System.Math.Abs(this.transform.eulerAngles.x - pieces[0].transform.eulerAngles.x);
        float minus_y = System.Math.Abs(this.transform.eulerAngles.y - pieces[0].transform.eulerAngles.y);
        float minus_z = System.Math.Abs(this.transform.eulerAngles.z - pieces[0].transform.eulerAngles.z);
        minus_x = minus_x > 180 ? (360 - minus_x) : minus_x;
        minus_y = minus_y > 180 ? (360 - minus_y) : minus_y;
        minus_z = minus_z > 180 ? (360 - minus_z) : minus_z;

        // Solved when the x and y gaps together are under 10 degrees and the z gap is under 30.
        // Mode 1 is what makes AfterComplete run the reset tweens.
        if (minus_x + minus_y < 10 && minus_z < 30)
        {
            rotatinBasedOnEurlerAngle = 1;
            return true;
        }
        return false;
    }

    void positionChanging(float horizontal, float Vertical)
    {
        if (levelName == 3)
        {
            // Level 3 turns this object about the diagonal of world up and right, driven by
            // horizontal alone. Every piece eases toward one shared rotation that looks from
            // pieces[0] toward the camera, instead of taking the drag.
            this.transform.RotateAround(this.transform.position, Vector3.up + Vector3.right, -horizontal * Time.deltaTime * rotationSensitivity);

            Quaternion targetRotate = Quaternion.LookRotation(mainCamera.transform.position - pieces[0].transform.position);
            for (int i = 0; i < pieces.Length; i++)
            {
                pieces[i].transform.rotation = Quaternion.Lerp(pieces[i].transform.rotation, targetRotate, Time.deltaTime * rotationSensitivity);
            }

            return;
        }
        this.transform.RotateAround(this.transform.position, Vector3.up, -horizontal * Time.deltaTime * rotationSensitivity);
        this.transform.RotateAround(this.transform.position, Vector3.right, -Vertical * Time.deltaTime * rotationSensitivity);


        RotatingChildObjects(horizontal, Vertical);
    }

    private void RandomPositioning()
    {
        float z_pos_rdm;
        float origin_h = 0;
        float origin_v = 0;

        pieces = GameObject.FindGameObjectsWithTag("fish");      //find LineObjects(fish)  
        // Pieces are kept nearest first, so pieces[0], the reference for completion and z
        // correction, is the closest piece.
        pieces = pieces.OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).ToArray();
        for (int i = 0; i < pieces.Length; i++)  //different z position
        {
            // Integer Random.Range excludes its upper bound, so z becomes -0.08 to 0.07; x and y
            // are kept.
            z_pos_rdm = Random.Range(-8, 8) / 100.0f;
            pieces[i].transform.position = new Vector3(pieces[i].transform.position.x, pieces[i].transform.position.y, (z_pos_rdm));
        }

        // The twist passes through positionChanging and is scaled by deltaTime and sensitivity.
        // With origin_h -10, sensitivity 100 and deltaTime 0.02, this object turns 20 degrees
        // about up. Other level numbers leave both values at zero.
        switch (levelName)
        {
            case 1:
                origin_h = -10;
                break;
            case 2:
                origin_v = 10;
                break;
            case 3:
                origin_h = 10;
                origin_v = origin_h;
                break;
        }

        positionChanging(origin_h, origin_v);
    }

    IEnumerator AfterComplete()
    {
        if (!checkComplete)
        {
            if (rotatinBasedOnEurlerAngle == 1)
            {
                for (int i = 0; i < pieces.Length; i++)
                {
                    // Only this object's tween names a callback, so onObjectRotateResetComplete
                    // runs once, after the one-second reset.
                    iTween.RotateTo(pieces[i], iTween.Hash("x", 0, "y", 0, "z", 0, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc));
                }
                iTween.RotateTo(this.gameObject, iTween.Hash("x", 0, "y", 0, "z", 0, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc, "oncomplete", "onObjectRotateResetComplete"));
            }

            checkComplete = true;

            yield return new WaitForSeconds(1.0f);

            GameObject audio = new GameObject();  //audio sound effect
            audio.AddComponent<AudioSource>();
            AudioSource sound = audio.GetComponent<AudioSource>();
            sound.clip = Resources.Load<AudioClip>("prefabs/complete");
            sound.Play();

            // Needs an object tagged "animation" that carries both an Animation and a
            // ToolTilePanel. The animation plays for one second, then the panel is hidden at once.
            GameObject animate = GameObject.FindGameObjectWithTag("animation");
            animate.GetComponent<Animation>().Play();

            yield return new WaitForSeconds(1.0f);
            animate.GetComponent<Animation>().Stop();
            animate.GetComponent<ToolTilePanel>().HideNow();
            effect = true;
            AfterCompleteSave();
            FindObjectOfType<InGame>().TeachLevelCompletedOne();
        }
    }

    /// <summary>
    /// Pieces spread 1.2× outward in x and y, then settle in three tiers. Because pieces is sorted
    /// nearest first, the inner tier is quickest. With 9 pieces, indices 0–2 take 0.4s after 0.2s,
    /// 3–5 take 0.5s after 0.3s, and 6–8 take 0.6s after 0.4s.
    /// </summary>
    private void onObjectRotateResetComplete()
    {
        for (int i = 0; i < pieces.Length; i++)
        {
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
        // Replacing runs of non-digits keeps only the digits of the scene name, so "Stage12" gives
        // 12. A name with no digits leaves nothing to parse, and int.Parse throws.
        Regex nameRegex = new Regex(@"\D*");
        string nameOfLevel = SceneManager.GetActiveScene().name;
        nameNum = int.Parse(nameRegex.Replace(nameOfLevel, ""));
        // For level 2 this writes LastCompleteLevel 2, key "3" as 1 and key "Img1" as 1, then
        // flushes them to storage.
        PlayerPrefs.SetInt("LastCompleteLevel", nameNum);
        PlayerPrefs.SetInt((nameNum + 1).ToString(), 1);
        PlayerPrefs.SetInt("Img" + (nameNum - 1), 1);
        PlayerPrefs.Save();
    }

    private bool GetCompleteFlag()
    {
        // Parses the whole scene name without stripping letters, so it succeeds only for an
        // all-digit name.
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
        // Both flags are set before the tween so the completion check pauses during the one-second
        // turn to the fixed demo pose.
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
    /// <summary>
    /// Named as the oncomplete callback in HelpPositionRestore; clearing both flags lets Update
    /// check completion again.
    /// </summary>
    private void onResetComplete()
    {
        helpTurning = false;
        movingFlag = false;
    }

}
