// 场景信息输入文件
[System.Serializable]
public class InputData
{
    /// <summary>
    /// Unity serializes the public fields of [System.Serializable] classes such as these.
    /// </summary>
    public InputDescription[] descriptions;
}

[System.Serializable]
public class InputDescription
{
    public string name;
    public string description;
    public string nation;
    public string url;
}
