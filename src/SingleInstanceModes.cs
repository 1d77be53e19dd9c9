/*
 * Single-instance modes, where NotInited is the default zero value.
 */
namespace CALRILIO
{
#region Enums
    public enum SingleInstanceModes
    {
        NotInited,
        ForEveryUser
    }
    #endregion
}
