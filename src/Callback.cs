/*
 * Declares delegate types that fix the signatures of void callbacks taking booleans, an int,
 * strings, a date, a Device, a brush or WPF labels, buttons, images and text boxes. They hold no
 * state, so any method with a matching parameter list can be bound to them.
 */
namespace CALRILIO
{
    using System.Windows.Controls;
    using System.Windows.Media;

    #region Delegates
    public delegate void BoolBoolCallback(bool a, bool b);

    public delegate void BoolCallback(bool b);

    /// <summary>
    /// Has the same shape as BoolCallback, yet C# will not convert one delegate type to the other
    /// without wrapping it.
    /// </summary>
    public delegate void BooleanCallback(bool bl);

    public delegate void ButtonBoolCallback(Button a, bool b);

    public delegate void ButtonCallback(Button btn, Image img, bool enabled);

    public delegate void DateTimeCallback(System.DateTime dt);

    public delegate void DeviceCallback(Device dev);

    public delegate void IntCallback(int input);

    public delegate void LabelButtonCallback(Label lb, Button bt, bool enable);

    public delegate void LabelLabelButtonCallback(Label lb1, Label lb2, Button bt0);

    public delegate void LabelStringCallback(Label lb, string str);

    /// <summary>
    /// Controls mostly come paired with their values: num with numEnabled, low with lowText, high
    /// with highText.
    /// </summary>
    public delegate void NdeLabelsCallback(Label num, bool numEnabled, TextBox comm, Label low, string lowText, Label high, string highText, Button bt, string commState);

    public delegate void SolidColorBrushCallback(SolidColorBrush s);

    public delegate void StringCallback(string str);

    public delegate void StringStringStringCallback(string str1, string str2, string str3);

    public delegate void VoidCallback();

    public delegate void WapmLabelsCallback(Label comm, Label linked, Button bt, int wapmnum);
    #endregion
}
