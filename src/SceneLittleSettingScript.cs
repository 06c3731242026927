/*
 * Holds one setting's name, its sub-settings, detail strings, buttons, images and texts, plus a
 * selected index and change value exposed through plain properties.
 */
using UnityEngine;
using UnityEngine.UI;
using Musync;

public class SceneLittleSettingScript : MonoBehaviour
{
    //选项名字
    public string settingName;
    //可选择项
    public SceneLittleSettingScript[] littleSettings;
    //细分选项详细说明
    public string[] settingDetails;
    //选项序列序号
    private int settingIndex;
    /// <summary>
    /// Stores any int as given, with no range check.
    /// </summary>
    public int SettingIndex
    {
        get { return settingIndex; }
        set { settingIndex = value;}
    }

    //左右变化按键
    public Button[] buttons;
    //按键显示图片
    public Image[] images;

    //选项相应变动值
    private int changeInt;

    //属性变化值
    public int ChangeInt
    {
        get { return changeInt; }
        set { changeInt = value; }
    }
    //选项相应字词说明
    public Text[] texts;

}
