using QuavaLia.Core.Storage;

namespace QuavaLia.Core.Scene;

/// <summary>Wire names of the refine request's <c>style</c> and <c>targetLang</c> fields.</summary>
public static class SceneNames
{
    public static string ServerName(this PolishStyle style) => style switch
    {
        PolishStyle.Business => "business",
        PolishStyle.Mine => "mine",
        _ => "everyday",
    };

    /// <summary>The translate target's Chinese language name, as the refine service takes it.</summary>
    public static string? ZhName(this TranslationTarget target) => target switch
    {
        TranslationTarget.English => "英语",
        TranslationTarget.SimplifiedChinese => "简体中文",
        TranslationTarget.TraditionalChinese => "繁体中文",
        TranslationTarget.Japanese => "日语",
        TranslationTarget.Korean => "韩语",
        TranslationTarget.Spanish => "西班牙语",
        TranslationTarget.French => "法语",
        TranslationTarget.German => "德语",
        _ => null,
    };
}
