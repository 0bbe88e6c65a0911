/*
 * Tracks Android runtime permission state and passes storage-permission answers from the Java side
 * to C# callbacks. On Start it asks the current Unity activity whether dynamic permissions are
 * needed and where storage lives, and it loads the saved per-permission status map from
 * PlayerPrefs JSON only when they are needed. HasPermission reads that map. VerifyStorage queues a
 * callback and asks the activity to verify storage. OnGranted and OnDenied take the request code
 * as a string, update and save the status, and then hand the answer to the queued callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PermissionManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until a PermissionManager has awakened, and a later
    /// instance replaces an earlier one.
    /// </summary>
    public static PermissionManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    [System.Serializable]
    public class PermissionData
    {
        public string permision_name;
        public int permision_status; //0 can request 1 YES -1 NO
    }

    [System.Serializable]
    public class Permissions
    {
        public PermissionData[] permissions;
    }

    public const string PERMISSIONS_KEY = "PERMISSIONS_KEY";
    public const int STORAGE_REQ_CODE = 1000; //android判定读写权限 必需
    public const string PM_STORGE_NAME = "android.permission.READ_EXTERNAL_STORAGE"; //android判定读写权限 必需

    private AndroidJavaObject _request;

    /// <summary>
    /// Static, so handlers are shared by all instances; _deliverStorageAnswer empties it after each
    /// storage answer.
    /// </summary>
    public static event Action<bool> OnReceiveStoragePermission;

    /// <summary>
    /// The working copy of the saved statuses, keyed by permission name; _writeToLocal rebuilds the
    /// serialized array from it on every save.
    /// </summary>
    private Dictionary<string, PermissionData> _permissionMap = new Dictionary<string, PermissionData>();

    private Permissions _permissions;

    /// <summary>
    /// Fetches the current activity on first use and caches it; the other Java calls in this class
    /// look the activity up again each time.
    /// </summary>
    public AndroidJavaObject Request
    {
        get
        {
            if (_request == null)
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                _request = jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return _request;
        }
    }

    private string _storagePath = "";
    public string StoragePath { get { return this._storagePath; } }

    private int _requestCode = 1001;

    /// <summary>
    /// Becomes true only at the end of _load; while it is false, HasPermission reports false and
    /// logs an error.
    /// </summary>
    private bool _loadMark = false;
    private bool _needPermission = false;

    public bool LoadMark { get { return this._loadMark; } }

    public bool NeedPermission { get { return this._needPermission; } }


    /// <summary>
    /// When no dynamic permission is needed, nothing is loaded and HasPermission grants every name
    /// without looking at the map.
    /// </summary>
    void Start()
    {
        _checkNeedDynamicPermission();

        if (_needPermission)
        {
            _load();
        }
    }

    private void _checkNeedDynamicPermission()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        _needPermission = jo.Call<bool>("NeedDynamicPermission");

        _storagePath = jo.Call<string>("GetStoragePath");
    }
    public void BrocastSystem(string filePath)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("BrocastSystem",filePath);
    }


    private void _load()
    {
        // A missing key yields the empty default, which skips parsing and leads to a fresh, empty
        // record that is saved at once.
        var data = PlayerPrefs.GetString(PERMISSIONS_KEY, "");
        if (data != "")
        {
            _permissions = JsonUtility.FromJson<Permissions>(data);
        }
        else
        {
            _permissions = null;
        }

        if (_permissions == null)
        {
            _permissions = new Permissions();

            _writeToLocal();
        }

        _permissionMap.Clear();

        // Stored data must not repeat a permission name, because Dictionary.Add throws on a
        // duplicate key.
        if (_permissions.permissions != null)
        {
            foreach (PermissionData p in _permissions.permissions)
            {
                _permissionMap.Add(p.permision_name, p);
            }
        }

        _loadMark = true;
    }

    public bool HasPermission(string permissionName)
    {
        if (!_needPermission) return true;

        if (!_loadMark)
        {
            Debug.LogError("没有加载权限数据");
            return false;
        }

        PermissionData pd = null;
        _permissionMap.TryGetValue(permissionName, out pd);

        // An unknown name is recorded with status 0 and saved, and it then fails the check below,
        // so its first query reports false.
        if (pd == null)
        {
            pd = new PermissionData();
            pd.permision_name = permissionName;
            pd.permision_status = 0;

            _permissionMap.Add(permissionName, pd);
            _writeToLocal();
        }

        // Only status 1 counts as granted; both 0 (requestable) and -1 (refused) report false.
        if (pd.permision_status != 1)
        {
            Debug.Log("android data:no permission");
            return false;
        }

        Debug.Log("android data:has permission");

        return true;
    }

    private void _writeToLocal()
    {
        if (_permissions == null)
        {
            _permissions = new Permissions();
        }
        _permissions.permissions = new List<PermissionData>(_permissionMap.Values).ToArray();
        string j = JsonUtility.ToJson(_permissions);
        PlayerPrefs.SetString(PERMISSIONS_KEY, j);
    }


    /// <summary>
    /// Does the same lookup-or-create as HasPermission but does not save; OnGranted and OnDenied
    /// save after they set the status.
    /// </summary>
    private PermissionData _getPermissionDataByName(string pname)
    {
        PermissionData pd = null;
        _permissionMap.TryGetValue(pname, out pd);

        if (pd == null)
        {
            pd = new PermissionData();
            pd.permision_name = pname;
            pd.permision_status = 0;

            _permissionMap.Add(pname, pd);
        }

        return pd;
    }


    public void VerifyStorage(Action<bool> action)
    {
        Debug.Log("[PermissionProvider] VerifyStorage");

        // Each call adds a handler; the next answer reaches every handler waiting for it once, and
        // they are then removed.
        OnReceiveStoragePermission += action;

        RequestPermissions(STORAGE_REQ_CODE, PM_STORGE_NAME);
    }

    public void RequestPermissions(int requestCode, params string[] permissions)
    {
        Debug.Log("[PermissionProvider] Requesting permissions: " + requestCode + " " + permissions);

        Request.Call("verifyPermissions", requestCode, permissions);
    }

    public void OnGranted(string requestCode)
    {
        Debug.Log("[PermissionProvider] OnGranted " + requestCode);

        // The code arrives as text, so it is compared with "1000"; any other code leaves the
        // status and the queued callbacks untouched.
        if (requestCode.Equals("" + STORAGE_REQ_CODE))
        {
            PermissionData pd = _getPermissionDataByName(PM_STORGE_NAME);
            pd.permision_status = 1;
            _writeToLocal();

            _deliverStorageAnswer(true);
        }
    }

    private static void _deliverStorageAnswer(bool granted)
    {
        // The waiting handlers are taken off before they run, so each answer is delivered once.
        Action<bool> waiting = OnReceiveStoragePermission;
        // The event is cleared before the captured handlers run, so a handler that calls
        // VerifyStorage again is queued for the next answer instead of receiving this one.
        OnReceiveStoragePermission = null;
        if (waiting != null)
        {
            waiting(granted);
        }
    }

    public void OnDenied(string requestCode)
    {
        Debug.Log("[PermissionProvider] OnDenied " + requestCode);

        if (requestCode.Equals("" + STORAGE_REQ_CODE))
        {
            PermissionData pd = _getPermissionDataByName(PM_STORGE_NAME);
            pd.permision_status = -1;
            _writeToLocal();

            _deliverStorageAnswer(false);
        }
    }

}
