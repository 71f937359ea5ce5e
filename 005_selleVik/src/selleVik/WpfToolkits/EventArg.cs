namespace selleVik.WpfToolkits
{
using System;


/// <summary>
/// 带有一个参数的事件参数
/// </summary>
/// <typeparam name="T"></typeparam>
public class EventArg<T> : EventArgs
{
    /// <summary>
    /// 设置获取参数
    /// </summary>
    public T Arg { get; set; }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="arg"></param>
    public EventArg(T arg)
    {
        // Arg has a public setter, so handlers can replace the value.
        Arg = arg;
    }

    /// <summary>
    /// 清空参数
    /// </summary>
    public void Clear()
    {
        // After Clear, Arg holds default(T): null for reference types and zero for numbers.
        Arg = default(T);
    }
}

/// <summary>
/// 带有两个参数的事件参数
/// </summary>
/// <typeparam name="T1"></typeparam>
/// <typeparam name="T2"></typeparam>
public class EventArgs<T1, T2> : EventArgs
{
    // 构造函数
    public EventArgs(T1 param1, T2 param2)
    {
        // Both values are fixed after construction because their setters are private.
        Arg1 = param1;
        Arg2 = param2;
    }

    /// <summary>
    /// 事件参数1
    /// </summary>
    public T1 Arg1 { get; private set; }

    /// <summary>
    /// 事件参数2
    /// </summary>
    public T2 Arg2 { get; private set; }
}
}
