/*
 * Runs a rotate-to-align puzzle. Dragging spins this object one way and every "fish"-tagged piece
 * the other way about their own centres. The level is solved when this object's folded X and Y
 * Euler angles add up to less than 4 degrees. StartInit collects the pieces, scrambles them and
 * sends the level's hashtags to InGame. Each Update turns touch or editor-mouse drag into clamped
 * rotation and lets the rotation coast to rest after release. It also gives the summed angle to
 * InGame's help bar and, once nothing is moving, runs the completion sequence a single time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Rotater : MonoBehaviour
{
    private bool _beginPlay = false;
    /// <summary>
    /// Degrees per second per unit of axis input; for example, an axis value of 2 with sensitivity
    /// 50 at a deltaTime of 0.02 turns the view 2 degrees in that frame.
    /// </summary>
    [SerializeField]
    private float rotationSensitivity;      // 旋转速度
    /// <summary>
    /// Set by isComplete or SkipPlay and never cleared here; once it is true, Update ignores all
    /// drag input.
    /// </summary>
    public bool checkFlag;      // 闯关要求检查flag
    public bool checkComplete;  // 检查是否完成
    public bool effect;         // 过关动画flag
    /// <summary>
    /// While true, Update skips the completion check; when idle it copies _helpTurning, so a
    /// running help tween also blocks the check.
    /// </summary>
    public bool movingFlag;    // 视图中Model是否有变动
    public bool helpFlag;      // 视图中的faqbox是否有变动
    private GameObject[] pieces;      // pieces为所有过河之前的node组合，先从tag查找后随机
    /// <summary>
    /// Set to 1 by isComplete or SkipPlay; AfterComplete tweens everything back to zero only when
    /// it is 1.
    /// </summary>
    private int rotatinBasedOnEurlerAngle;     // 是否成功
    private float horizontal;       // 视图中mouseSpeedX的值(取值范围：-1~1)
    private float Vertical;         // 视图中mouseSpeedY的值(取值范围：-1~1)
    private float runningTime;      // 计时
    /// <summary>
    /// Counts down by 2 per second once effect is on and stops after passing -1, which takes about
    /// one second from 1.
    /// </summary>
    private float xValue = 1f;
    public Material testMat;
    private InGame inGame;                      // 游戏中的通用基础功能
    private GameObject mainCamera;
    /// <summary>
    /// Recomputed every frame, even while input is blocked, before the help bar and isComplete read
    /// it.
    /// </summary>
    private float deltaXY;
    private bool _helpTurning = false;  // 帮助演示的回转中
    void Awake()
    {
        checkFlag = false;          // 初始状态
        checkComplete = false;
        effect = false;             // 开始闯关效果为关
        horizontal = 0f;            // x轴
        Vertical = 0f;              // y轴
        runningTime = 0f;           // 计时器0
        movingFlag = false;         // 鼠标没有在Model视图移动
        // With multi-touch off, touch handling reads only GetTouch(0).
        Input.multiTouchEnabled = false;
        helpFlag = false;           // Help窗口未开启
        PlayerPrefs.SetInt("HelpFlag", 0);   // 在保存本机的记录中，对应的关卡置1（表示完成）
        // Found here, in Awake, so StartInit, which Start calls later, can already use it.
        inGame = FindObjectOfType<InGame>();    // 本游戏的基础功能脚本
    }
    // Start is called before the first frame update
    void Start()
    {
        StartInit();
    }

    // Update is called once per frame
    //  1. deltaTime：上一帧执行到当前帧的时间，单位为秒。
    void Update()
    {
        // A drag that starts over a UI element does not rotate the model.
        if (!checkFlag && !EventSystem.current.IsPointerOverGameObject())
        {
            // The touch branch applies only on iOS and Android players, and the mouse branch only
            // in the editors; any other platform always takes the coasting branch.
            if (Input.touchCount > 0
             && (Application.platform == RuntimePlatform.IPhonePlayer
             || Application.platform == RuntimePlatform.Android))
            {
                //iOS touch
                //1. 如果触摸手势的阶段是“移动手指”，则返回true,mouse以外的其它类型过级时，必须进行该操作【TouchPhase.Moved】
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    // Makes the timer nonzero on the first drag frame; from then on the check near
                    // the end of Update advances it every frame.
                    if (runningTime == 0)
                        runningTime += Time.deltaTime;
                    // 视线移动
                    movingFlag = true;
                    // X = mouseMovingSpeedX
                    horizontal = Input.GetAxis("Mouse X");
                    // Y = mouseMovingSpeedY
                    Vertical = Input.GetAxis("Mouse Y");
                    // 限值范围：（-speed~speed）可转
                    horizontal = horizontal > 2.0f ? 2.0f : (horizontal < -2.0f ? -2.0f : horizontal);
                    // 限值范围：（-speed~speed）可转
                    Vertical = Vertical > 2.0f ? 2.0f : (Vertical < -2.0f ? -2.0f : Vertical);

                    positionChanging(horizontal, Vertical);
                }
            }
            else if ((Application.platform == RuntimePlatform.WindowsEditor
                || Application.platform == RuntimePlatform.OSXEditor)
                && Input.GetMouseButton(0))
            {
                //编辑器鼠标检测
                //1. 在第一帧被按下时返回true,拖动（mouse)过级时,需要必须进行该操作【Input.GetMouseButton】
                if (runningTime == 0)
                    runningTime += Time.deltaTime;
                movingFlag = true;
                horizontal = Input.GetAxis("Mouse X");      // X = mouseMovingSpeedX
                Vertical = Input.GetAxis("Mouse Y");        // Y = mouseMovingSpeedY
                // The editor clamps to ±5, while touch clamps to ±2.
                horizontal = horizontal > 5.0f ? 5.0f : (horizontal < -5.0f ? -5.0f : horizontal);
                Vertical = Vertical > 5.0f ? 5.0f : (Vertical < -5.0f ? -5.0f : Vertical);

                positionChanging(horizontal, Vertical);
            }
            else
            {
                // no drag: ease back to rest
                horizontal = Mathf.Lerp(horizontal, 0, 5 * Time.deltaTime);
                // At 60 fps the factor is about 0.083, so an axis value of 2 eases to about 1.83
                // on the next frame; values below 0.03 snap to 0.
                Vertical = Mathf.Lerp(Vertical, 0, 5 * Time.deltaTime);

                if (System.Math.Abs(horizontal) < 0.03)
                {
                    horizontal = 0;
                }
                if (System.Math.Abs(Vertical) < 0.03)
                {
                    Vertical = 0;
                }
                // Coasting continues only while both axes are nonzero, so it stops entirely as
                // soon as either axis snaps to zero.
                if (horizontal != 0 && Vertical != 0)
                {
                    positionChanging(horizontal, Vertical);
                }
                else
                {
                    movingFlag = _helpTurning;
                }
            }

        }

        deltaXY = CountDeltaXY();

        ChangeHelpRoll();
        // pieces为所有过河的小图合集
        if (!movingFlag)
        {
            // Nothing in this class ever sets checkFlag back to false.
            if (isComplete())
            {
                checkFlag = true;
            }
            if (checkFlag)
            {
                if (!checkComplete)
                {
                    // AfterComplete sets checkComplete before its first yield, so only the first
                    // start in this frame does any work and later frames start no more.
                    StartCoroutine("AfterComplete");
                }
            }
            if (checkComplete)
            {
                if (effect)
                {
                    if (xValue > -1)
                    {
                        xValue -= 2f * Time.deltaTime;
                        AfterCompleteEffect();
                    }
                }
            }

        }
        //增加时间计时器
        if (runningTime > 0)
            runningTime += Time.deltaTime;
        // runningTime counts from the first drag, so help appears 5 seconds after it; helpFlag
        // keeps this to one showing.
        if (runningTime > 5f)   // 延时5s显示
        {
            if (!helpFlag)
            {
                inGame.HelpShow();  // 【Help】窗口显示
                helpFlag = true;
            }
        }
        // Escape is handled even after the level is solved, and Home is called whether or not an
        // event was reported.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            _reportPressEscapedAndGoHome();
            inGame.Home();
        }
    }

    /// <summary>
    /// Maps the active scene to an analytics event name; scenes not listed here report nothing.
    /// </summary>
    private void _reportPressEscapedAndGoHome()
    {
        string name = SceneManager.GetActiveScene().name;
        string escapedEventId = null;
        if (name == "GamePlay")
        {
            escapedEventId = "GamePlay_Click_Escape";
        }
        else if (name == "Restart")
        {
            escapedEventId = "Restart_Click_Escape";
        }
        else if (name == "Share" || name == "TeachShare")
        {
            escapedEventId = "Share_Click_Escape";
        }
        if (escapedEventId != null)
        {
            AdSdk.Instance.SendEventAndLevel(escapedEventId);
        }
    }

    /// <summary>
    /// 游戏关卡初始化
    /// </summary>
    private void StartInit()
    {
        // 在视野中，所有的过河小图，加入pieces行列，后期制作中，要打上“fish”标签。
        pieces = GameObject.FindGameObjectsWithTag("fish");
        //代替方法，用distance计算
        pieces = pieces.OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).ToArray();
        // mainCamera对象，需要打上“MainCamera”标签
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        // Needs pieces filled and sorted first; it scrambles those pieces.
        RandomPositioning();  // 随机化视线

        // A level number outside 1 to the length of the hashtag table makes LevelTag throw.
        int levelName = GetRunningLv();

        string tag = LevelTag(levelName);
        inGame.ChangeTagInGamePlay(tag);
    }

    /// <summary>
    /// 计算当前视线X角度,Y角度的合计和
    /// </summary>
    private float CountDeltaXY()
    {
        // Euler angles lie in 0 to 360; each is folded to its distance from zero, so x = 350 and y
        // = 5 give 10 + 5 = 15.
        float deltaTempX = System.Math.Abs((transform.eulerAngles.x));
        float deltaTempY = System.Math.Abs((transform.eulerAngles.y));
        deltaTempX = deltaTempX > 180 ? 360 - deltaTempX : deltaTempX;              //处理负数的度角度处理，大于180度的转化为对应的负度数
        deltaTempY = deltaTempY > 180 ? 360 - deltaTempY : deltaTempY;              //处理负数的度角度处理，大于180度的转化为对应的负度数

        return deltaTempX + deltaTempY;
    }

    /// <summary>
    /// 判断是否满足闯关条件（是否到达设定角度范围之内
    /// </summary>
    private bool isComplete()
    {
        // For example, x = 359 and y = 2 fold to 1 + 2 = 3, which counts as solved; the Z angle is
        // ignored.
        if (deltaXY < 4)
        {

            rotatinBasedOnEurlerAngle = 1;
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// 相机视线移动控制
    /// </summary>
    private void positionChanging(float horizontal, float Vertical)
    {
        // RandomPositioning calls this during StartInit, so BeginPlay fires at level start, before
        // any drag.
        if (!_beginPlay)
        {
            _beginPlay = true;
            inGame.BeginPlay();
        }

        //围绕视线中心，Y轴旋转
        transform.RotateAround(transform.position, Vector3.up, -horizontal * Time.deltaTime * rotationSensitivity);
        //围绕视线中心，X轴旋转
        transform.RotateAround(transform.position, Vector3.right, -Vertical * Time.deltaTime * rotationSensitivity);
        //小图片的转换
        RotatingChildObjects(horizontal, Vertical);
    }

    private void RotatingChildObjects(float horizontal, float Vertical)
    {
        //遍历每个pieces对象，对其进行同步旋转（挂载节点同步）
        for (int i = 0; i < pieces.Length; i++)
        {
            // Pieces turn with the input sign, opposite to the main object, about their own
            // positions.
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.up, horizontal * Time.deltaTime * rotationSensitivity);
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.right, Vertical * Time.deltaTime * rotationSensitivity);
            // Every piece is corrected by pieces[0]'s Z offset (the nearest after sorting), scaled
            // by deltaTime but not by sensitivity.
            float deltaZ = transform.eulerAngles.z - pieces[0].transform.eulerAngles.z;     //为了防止小图视图颠倒，在Z轴进行校准，让所有小图与main的Z轴统一
            pieces[i].transform.RotateAround(pieces[i].transform.position, Vector3.forward, deltaZ * Time.deltaTime);
        }
    }

    /// <summary>
    /// 视线随机
    /// </summary>
    private void RandomPositioning()
    {

        float posX, posY, posZ;
        for (int i = 0; i < pieces.Length; i++)
        {
            // The integer Random.Range returns -8 to 7, so each piece's Z becomes -0.08 to 0.07
            // while its X and Y stay the same.
            posZ = Random.Range(-8, 8) / 100f;
            pieces[i].transform.position = new Vector3(pieces[i].transform.position.x, pieces[i].transform.position.y, posZ);
        }
        // The scramble amount depends on the frame's deltaTime; with sensitivity 10 and a
        // deltaTime of 0.02, each axis turns by 230 × 0.02 × 10 = 46 degrees.
        posX = 230f;
        posY = -230f;
        positionChanging(posX, posY);
    }

    IEnumerator AfterComplete()
    {
        if (!checkComplete)
        {
            //Roll和Help消失
            inGame.HideSomeUI();
            if (rotatinBasedOnEurlerAngle == 1)
            {


                Debug.Log("PolyTravel::Start Rotate");

                for (var i = 0; i < pieces.Length; i++)
                {
                    iTween.RotateTo(pieces[i], iTween.Hash("x", 0, "y", 0, "z", 00, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc));
                }

                // After the one-second tween, iTween calls onObjectRotateResetComplete on this
                // object.
                iTween.RotateTo(gameObject, iTween.Hash("x", 0, "y", 0, "z", 0, "time", 1.0f, "easeType", iTween.EaseType.easeOutCirc, "oncomplete", "onObjectRotateResetComplete"));
            }
            // Set before the first yield so that Update does not start another run on later
            // frames.
            checkComplete = true;
            yield return new WaitForSeconds(1);
            GameObject voice = new GameObject();
            voice.AddComponent(typeof(AudioSource));
            AudioSource voice_source = voice.GetComponent<AudioSource>();
            voice_source.clip = Resources.Load<AudioClip>("prefabs/complete");
            voice_source.Play();
            // A GameObject tagged "animation" with an Animation component must exist in the scene,
            // or this line throws.
            GameObject animate = GameObject.FindGameObjectWithTag("animation");
            animate.GetComponent<Animation>().Play();
            yield return new WaitForSeconds(1);
            animate.GetComponent<Animation>().Stop();
            // Starts the xValue countdown in Update.
            effect = true;
            AfterCompleteSave();
            inGame.LevelCompleted();
        }
    }

    /// <summary>
    /// 完成关卡之后的本地保存
    /// </summary>
    public void AfterCompleteSave()
    {
        //记录完成的最大关卡数
        int levelName = GetRunningLv();
        // Stores the level just played, whatever value was stored before.
        PlayerPrefs.SetInt("LastCompleteLevel", levelName);
        // 已经完成的保存到本机
        PlayerPrefs.SetInt("Img" + (levelName - 1), 1);
        //保存
        PlayerPrefs.Save();
    }

    private bool GetCompleteFlag()
    {
        // Parses the scene name as a number and reads the key for the next number; scene "3" reads
        // key "4". A non-numeric scene name throws.
        if (PlayerPrefs.GetInt((int.Parse(SceneManager.GetActiveScene().name) + 1).ToString()) == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 该关卡完成之后的过关效果
    /// </summary>
    private void AfterCompleteEffect()
    {
    }

    public void HelpPositionRestore()
    {

        _helpTurning = true;
        movingFlag = true;
        // Tweens to a fixed demo pose over one second; onResetComplete clears both flags when it
        // ends.
        iTween.RotateTo(gameObject, iTween.Hash("x", -18, "y", -20, "z", -12, "time", 1.0f
                                            , "easeType", iTween.EaseType.easeOutQuint
                                            , "oncomplete", "onResetComplete"));

        for (var i = 0; i < pieces.Length; i++)
        {
            // Pieces go to their own fixed pose, and no completion callback is attached.
            iTween.RotateTo(pieces[i], iTween.Hash("x", -1, "y", 10, "z", -19, "time", 1.0f
                                                , "easeType", iTween.EaseType.easeOutQuint));
        }
    }

    void onResetComplete()
    {
        _helpTurning = false;
        movingFlag = false;
    }

    /// <summary>
    /// Each piece gets a 0.2-second MoveTo that scales its x and y by 1.2, plus a delayed MoveFrom
    /// that starts from its position as read here. The pieces are split into thirds in
    /// nearest-first order, for example indices 0–2, 3–5 and 6–8 of nine, with longer delays and
    /// durations for each later third.
    /// </summary>
    void onObjectRotateResetComplete()
    {
        for (var i = 0; i < pieces.Length; i++)
        {
            iTween.MoveTo(pieces[i], iTween.Hash("x", pieces[i].transform.position.x * 1.2, "y", pieces[i].transform.position.y * 1.2, "z", pieces[i].transform.position.z, "time", 0.2f
                                                , "easeType", iTween.EaseType.easeOutCirc));
            if (i < pieces.Length / 3)
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.4f
                                                , "easeType", iTween.EaseType.easeOutQuint, "delay", 0.2f));
            }
            else if (i < pieces.Length * 2 / 3)
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.5f
                                                , "easeType", iTween.EaseType.easeOutQuint, "delay", 0.3f));
            }
            else
            {
                iTween.MoveFrom(pieces[i], iTween.Hash("x", pieces[i].transform.position.x, "y", pieces[i].transform.position.y, "z", pieces[i].transform.position.z, "time", 0.6f
                                                , "easeType", iTween.EaseType.easeOutQuint, "delay", 0.4f));
            }
        }
    }

    public void PrintRotation()
    {
        Debug.Log("eulerAngles:" + transform.eulerAngles.x + " " + transform.eulerAngles.y + " " + transform.eulerAngles.z);
        // Reads pieces[1], so at least two pieces must exist.
        Debug.Log("ChildEulerAngles:" + pieces[1].transform.eulerAngles.x + " " + pieces[1].transform.eulerAngles.y + " " + pieces[1].transform.eulerAngles.z);
    }

    /// <summary>
    /// "GamePlay" reads the level saved in RunningLv; any other scene name must parse as an
    /// integer, or int.Parse throws.
    /// </summary>
    private int GetRunningLv()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        int levelName = 0;

        if (sceneName == "GamePlay")
        {
            levelName = PlayerPrefs.GetInt("RunningLv");
        }
        else
        {                   // 在关卡界面选择的那一关
            levelName = int.Parse(sceneName);
        }
        return levelName;
    }

    private void ChangeHelpRoll()
    {
        // Receives 0 when the view is perfectly aligned and larger values the further it is off.
        inGame.UpdateHelpBarSize(deltaXY);
    }

    /// <summary>
    /// Because checkFlag blocks drag input, movingFlag stays false, and the next Update starts
    /// AfterComplete.
    /// </summary>
    public void SkipPlay()
    {
        movingFlag = false;
        checkFlag = true;
        rotatinBasedOnEurlerAngle = 1;
    }

    /// <summary>
    /// 根据关卡标识显示对应的关卡Tag组合
    /// </summary>
    /// <param name="levelName"></param>
    /// <returns>关卡Tag组合</returns>
    private string LevelTag(int levelName)
    {
        //存储每个level的hashtags
        string[] levelName2hashtag = { "Love symbol", "Flower,Rose", "Animalia,Eat rats",
        "Art of paper", "Candy,Hawthorn", "Bear,Bamboo", "Emperor,Prayer", "Red crown patch", "Mid-Autumn Festival",
        "Dragon Boat Festival", "Folklore,Resemble  snakes", "Spring Festival,Sphere", "Panda,Plant", "Seed lotus", "Royal palace", "National animals",
        "Birds,Intelligent", "National flower", "Korean martial art", "Rice,Mixing  ingredient", "National Costume", "Wing,Moth", "Bag,Wish",
        "Mask,Korean dance", "Japan highest volcano", "Japanese women,performing", "Full-contact wrestling", "Mask,Fox", "Vinegared rice", "Flower,Pink",
        "Japanese craft", "Paper folding fans", "Bearded man,Doll", "Sweet and sour", "Symbol,Statue", "Animal,Thanksgiving", "String instrument",
        "National symbol,Bird", "Chicago Bulls", "Thanksgiving,Pie", "Ground meat,Bread", "Turkey ingredients",
        "Bronze,Bowling Green", "Maplewood board", "Royal fowl", "One-seeded fruits", "Royal coat,Symbol", "Royal coat,Horned", "Ball,David Beckham",
        "Used by Queen", "Sphere,Earth", "Bird,Orange breast", "Animal,Spitting", "Red caramel,Apple", "Colourful passerine bird", "Marine fish", "Sleepy,Eat leaves",
        "Leaping,Bag", "second-largest living bird", "duck-billed,egg-laying", "Red claw,Freshwater", "Yellow fruit", "Shy bird", "Fruit,Hard,Woody", "Triangular  structure", "Hang upside down",
        "Woman,Greater power", "hump", "Egypt king", "Long-term preservation,Corpse", "Fleshy,Making burlap", "Amulets,Seals", "Canine head", "Cat goddess", "Multi-seed,Thin membrane",
        "Clustered  fruits", "Very sour", "Olympic,Torch", "Sparta,Protection head", "Sweet chili", "Smoother clay,painting", "Gem", "Greek sculpture symbol",
        "Symbol of peace", "Ring,Candy", "Balloon,Manned", "Flower,Romantic", "Small cake,Cream", "High,Female shoes", "Fermented milk products", "National symbol,Animal",
        "Purple chicken", "Horseshoe,Flower", "Colorful lips", "Grey,Long nose", "Hard shell,Juicy", "flat seed", "Bird,Sharp-mouthed", "White melon", "Egg-shaped,100-500 seeds",
        "Thin skin,Oval", "Flavored fruit", "Animal,Developed brain", "Bird,Vivid green" };

        // Levels are one-based; level 2 takes "Flower,Rose" and returns "#Flower #Rose".
        string[] hashtags = levelName2hashtag[levelName - 1].Split(',');  //取levelName - 1对应的字符串,以,分割字符
        string hashTagString = "#" + string.Join(" #", hashtags);
        return hashTagString;
    }
}
