/*
 * Declares the wrapped SDK version constant and the delegate types for starting SDK setup and
 * reporting its outcome.
 */
using UnityEngine;
using UnityEngine.Serialization;
using AOT;

public abstract class PangleBase
{
    //封装SDK 版本号
    public const string PangleSdkVersion = "4.7.0.0";

    #region delegate
    /// <summary>
    /// An initializer receives the callback that it later invokes with the result.
    /// </summary>
    public delegate void InitializeSDK(PangleInitializeCallBack callback);
    public delegate void PangleInitializeCallBack(bool success, string message);
    #endregion
}
