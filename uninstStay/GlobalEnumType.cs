/*
 * Defines state enums for conversion and parsing progress, for per-item or overall scope, and the
 * four message kinds that select WarningMessageWindow's icon and help button.
 */
using System;
using System.Windows;

namespace uninstStay;

[Flags]
public enum SwitchingStateType
{
    未开始 = 0,
    开始转换 = 1,
    停止转换 = 2,
    转换失败 = 3,
    解析失败 = 4,
    解析完成 = 5,
    试用已满 = 6
}

public enum ConversionFormatType
{
    待处理,
    正在处理,
    处理完成,
    处理失败,
    重新生成
}

/// <summary>
/// 转换的单个模型上下文
/// </summary>
public enum ConversionModelType
{
    单个,
    总共
}

/// <summary>
/// 总共页面转换的模型上下文
/// </summary>
public enum ConversionFormatAllType
{
    待处理 = 0,
    正在处理 = 1,
    处理完成 = 2
}

public enum WarningMessageType
{
    Prompt = 0,
    Warning = 1,
    Success = 2,
    Error = 3
}
